/*
 * Supports one clause of a DevExpress filter control. It fills a combo box settings object with
 * the values the prompt provider returns for the clause's column, and keeps query prompt names in
 * the same item list. Prompt names starting with "?" sit ahead of the plain values, and every
 * change builds a new array and assigns it as ItemsSource. Renames and selections also reach the
 * live ComboBoxEdit inside the clause's visual node. Its new value is committed through the
 * enclosing InplaceFilterEditor, or, without one, its popup is just closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorraTia.Interfaces;
using TorraTia.Components.ViewModels;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Editors.Filtering;
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Core.Native;

namespace TorraTia.Utility
{
  class DxFilterColumnHelper
  {
    private string _newPromptName;
    private bool _comboUpdated;

    public string ColumnName { get; private set; }

    public ComboBoxEditSettings EditSettings { get; private set; }

    public ClauseNode Node { get; private set; }

    public IDxFilterControlPromptProvider ValueProvider { get; private set; }

    public DxFilterColumnHelper(ClauseNode node, IDxFilterControlPromptProvider provider)
    {
      EditSettings = new ComboBoxEditSettings();
      Node = node;
      // ColumnName is read once from the node's first operand, which must not be null.
      ColumnName = node.FirstOperand.PropertyName;
      ValueProvider = provider;
    }

    public static string GetSelectedValue(ClauseNode currentNode)
    {
      if (currentNode == null)
        return null;

      // Looks at the first ComboBoxEdit under the node's visual, which must be a FrameworkElement;
      // no combo or no value gives null.
      var comboBox = LayoutHelper.FindElementByType((FrameworkElement)currentNode.VisualNode, typeof(ComboBoxEdit)) as ComboBoxEdit;
      if (comboBox == null || comboBox.EditValue == null)
        return null;

      return comboBox.EditValue.ToString();
    }
    /// <summary>
    /// Create the combo box to go in the middle of an operator, i.e.,
    /// 'ContactName'  'LIKE'  [ComboBox with Contacts]
    /// </summary>
    public void CreateEditors()
    {
      if (EditSettings == null || ValueProvider == null || Node == null)
        return;
      // No values leaves ItemsSource as it was. The array is sized from Count, so the provider's
      // collection must enumerate exactly that many items.
      var values = ValueProvider.GetColumnValues(ColumnName);
      if (values == null || values.Count == 0)
        return;
      var pickList = new object[values.Count];
      int i = 0;
      foreach (var result in values)
      {
        if (result is DateTime)
        {
          // The value is a date/time, so convert it to a date/time value model so that
          // the editing control has access to ToLongUserFriendlyString(), etc.
          //
          pickList[i++] = new DxDateItemViewModel(result);
        }
        else
        {
          pickList[i++] = result;
        }
      }
      // This is the main part. Attach the list of items to the editor.
      EditSettings.ItemsSource = pickList;
    }

    public void AddQueryPrompt(string promptName)
    {
      if (EditSettings == null)
        return;
      var values = EditSettings.ItemsSource as object[];
      if (values == null)
      {
        // There are no existing prompt names, so create a new list
        //
        EditSettings.ItemsSource = new object[] { promptName };
        return;
      }
      // Prompt names are kept at the front: the loop stops at the first item that is null, blank
      // or not starting with "?", and the new name is inserted there. For ["?A", "x"], adding "?B"
      // gives ["?A", "?B", "x"]; a name already present changes nothing.
      var promptList = new List<object>(values);
      if (promptList.Contains(promptName))
        return; // Trying to insert something already there
      int i = 0;
      for (; i < promptList.Count; ++i)
      {
        var ps = promptList[i];
        if (ps == null || string.IsNullOrWhiteSpace(ps.ToString()) || !ps.ToString().StartsWith("?"))
          break;
      }
      promptList.Insert(i, promptName);
      EditSettings.ItemsSource = promptList.ToArray();
    }

    public void RenameQueryPrompt(string oldName, string newName)
    {
      if (EditSettings == null)
        return;
      if (string.IsNullOrWhiteSpace(oldName))
        return;
      if (string.IsNullOrWhiteSpace(newName))
        return;
      var values = EditSettings.ItemsSource as object[];
      if (values == null)
        return;
      var promptList = new List<object>(values);
      // The new name takes the old one's position, so prompt order is kept; after that, a combo
      // showing the old name is updated too.
      int i = promptList.IndexOf(oldName);
      if (i == -1)
        return;
      promptList.RemoveAt(i);
      promptList.Insert(i, newName);
      EditSettings.ItemsSource = promptList.ToArray();
      RenameEditValue(oldName, newName);
    }

    public void RemoveQueryPrompt(string promptName)
    {
      if (EditSettings == null)
        return;
      if (string.IsNullOrWhiteSpace(promptName))
        return;
      var values = EditSettings.ItemsSource as object[];
      if (values == null)
        return;
      var promptList = new List<object>(values);
      int i = promptList.IndexOf(promptName);
      if (i == -1)
        return;
      promptList.RemoveAt(i);
      EditSettings.ItemsSource = promptList.ToArray();
    }

    public void SelectQueryPrompt(string itemName)
    {
      if (Node == null)
        return;
      if (string.IsNullOrWhiteSpace(itemName))
        return;
      // The target name and a done flag live in fields because the ForEachElement callback
      // receives only the element; the flag makes only the first active combo take the value.
      _newPromptName = itemName;
      _comboUpdated = false;
      LayoutHelper.ForEachElement((FrameworkElement)Node.VisualNode, SelectPromptInActiveCombo);
    }

    private void RenameEditValue(string oldName, string newName)
    {
      var comboBox = LayoutHelper.FindElementByType((FrameworkElement)Node.VisualNode, typeof(ComboBoxEdit)) as ComboBoxEdit;
      if (comboBox == null)
        return;
      if (comboBox.EditValue == null)
        return;
      // Only a combo currently showing the old name is changed; it is put into active in-place
      // mode before the new value is set and committed.
      if (comboBox.EditValue.ToString() == oldName)
      {
        comboBox.EditMode = EditMode.InplaceActive;
        comboBox.EditValue = newName;
        var inplaceEditor = LayoutHelper.FindParentObject<InplaceFilterEditor>(comboBox);
        if (inplaceEditor == null)
        {
          comboBox.ClosePopup();
          return;
        }
        inplaceEditor.CommitEditor(true);
      }
    }

    private void SelectPromptInActiveCombo(FrameworkElement element)
    {
      if (_comboUpdated)
        return;
      var comboBox = element as ComboBoxEdit;
      if (comboBox == null || !comboBox.IsEditorActive)
        return;
      comboBox.EditValue = _newPromptName;
      _comboUpdated = true;
      var inplaceEditor = LayoutHelper.FindParentObject<InplaceFilterEditor>(comboBox);
      if (inplaceEditor == null)
      {
        comboBox.ClosePopup();
        return;
      }
      inplaceEditor.CommitEditor(true);
    }

  }
}
