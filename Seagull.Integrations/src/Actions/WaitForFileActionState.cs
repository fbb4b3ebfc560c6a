/*
 * Holds a working copy of a wait-for-file action's scan folder and filter, taken from the action
 * when the state is constructed.
 */
using System;

using Seagull.Repository.FileTargets;

namespace Seagull.Integrations.Actions
{
   #region State Class             - Add all state variables here!
   internal class WaitForFileActionState
   {
      #region Member Variables

      public FolderTarget ScanFolder = null;

      public string Filter = String.Empty;

      #endregion



      #region Constructors
      public WaitForFileActionState(WaitForFileAction action)
      {
         // A new FolderTarget is built from the action's file system and path, so setting Path or
         // FileSystem on this state's ScanFolder leaves the action's own FolderTarget object
         // unchanged.
         ScanFolder = new FolderTarget() { FileSystem = action.ScanFolder.FileSystem, Path = action.ScanFolder.Path};
         Filter = action.Filter;
      }
      #endregion
   }
   #endregion
}
