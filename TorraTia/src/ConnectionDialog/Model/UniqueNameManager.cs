using System.Collections.Generic;
using TorraTia.ConnectionDialog.Interfaces;

namespace TorraTia.ConnectionDialog.Model
{
  /// <summary>Utility class for managing tables and their aliases.</summary>
  internal class UniqueNameManager
  {
    /// <summary>
    /// Hands out unique names, generating numbered ones through the transformer when a name is
    /// blank or already taken.
    /// </summary>
    public INumericNameTransformer Transformer { get; private set; }

    private UIDManager _idManager = new UIDManager(1);
    private List<string> _uniqueNames = new List<string>();

    public UniqueNameManager(INumericNameTransformer transformer)
    {
      Transformer = transformer;
    }

    /// <summary>
    /// With ignoreSuffixDifference, a free name in the transformer's numbered form also takes its number, so that a
    /// generated name can't repeat it.
    /// </summary>
    public string ReserveName(string name, bool allowNullName = false, bool ignoreSuffixDifference = false)
    {
      if (Transformer == null)
        return null;
      if (string.IsNullOrWhiteSpace(name))
      {
        if (allowNullName)
          return ReserveNewName();
        return null;
      }

      // A free name is kept as given; a taken one is replaced by a new generated name instead of
      // being rejected.
      if (!_uniqueNames.Contains(name))
      {
        int id;
        if (ignoreSuffixDifference && Transformer.ExtractUserFriendyNumber(name, out id))
          _idManager.Reserve(id);
        _uniqueNames.Add(name);
        return name;
      }

      return ReserveNewName();
    }

    public string ReserveNewName()
    {
      if (Transformer == null)
        return null;

      string name = null;
      string previous;

      // IDs start at 1; released IDs can be handed out again.
      // A generated name that a caller already reserved explicitly is skipped; its ID stays taken
      // until that name is released. A format that gives every ID the same name ends the search.
      do
      {
        previous = name;
        int id = _idManager.NextAvailable(true);
        Transformer.ToUserFriendlyName(id, out name);
      } while (name != previous && _uniqueNames.Contains(name));
      _uniqueNames.Add(name);
      return name;
    }

    public void ReleaseName(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        return;
      if (Transformer == null)
        return;
      if (!_uniqueNames.Contains(name))
        return;
      _uniqueNames.Remove(name);
      int id;
      // Only names that the transformer can parse back to a number return an ID to the pool.
      if (Transformer.ExtractUserFriendyNumber(name, out id))
        _idManager.Release(id);
    }

    public bool NameExists(string name)
    {
      return _uniqueNames.Contains(name);
    }

    public void Reset()
    {
      _uniqueNames.Clear();
      _idManager.ReleaseAll();
    }
  }
}
