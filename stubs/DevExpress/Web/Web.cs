// Stand-in for DevExpress ASP.NET (DevExpress.Web): grid context menu items, the virtual tree view nodes, the upload
// control's file and validation settings, and the IE compatibility header; only the members the Print Portal calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace DevExpress.Web
{
    public enum GridViewContextMenuType { Columns, Footer }

    public enum GridViewContextMenuCommand { SortAscending, SortDescending, ClearSorting, GroupByColumn, UngroupColumn, HideColumn }

    public class ItemImage
    {
        public string Url { get; set; }
    }

    public class GridViewContextMenuItem
    {
        public GridViewContextMenuItem(string text, string name)
        {
            Text = text;
        }

        public GridViewContextMenuItem(GridViewContextMenuCommand command, string name)
        {
        }

        public string Text { get; set; }
        public bool BeginGroup { get; set; }
        public ItemImage Image { get; } = new ItemImage();
    }

    public class GridViewContextMenuItemCollection : List<GridViewContextMenuItem>
    {
        public void Add(GridViewContextMenuItem[] items)
        {
            AddRange(items);
        }
    }

    public class ASPxGridViewContextMenuEventArgs : EventArgs
    {
        public ASPxGridViewContextMenuEventArgs(GridViewContextMenuType menuType)
        {
            MenuType = menuType;
        }

        public GridViewContextMenuType MenuType { get; private set; }
        public GridViewContextMenuItemCollection Items { get; } = new GridViewContextMenuItemCollection();
    }

    /// <summary>A node of a tree whose children are made on demand.</summary>
    public class TreeViewVirtualNode
    {
        public TreeViewVirtualNode(string name, string text)
            : this(name, text, string.Empty, string.Empty)
        {
        }

        public TreeViewVirtualNode(string name, string text, string imageUrl, string navigateUrl)
        {
            Image.Url = imageUrl;
        }

        public ItemImage Image { get; } = new ItemImage();
        public bool IsLeaf { get; set; }
        public bool Expanded { get; set; }
        public object DataItem { get; set; }
    }

    public class TreeViewVirtualModeCreateChildrenEventArgs : EventArgs
    {
        public TreeViewVirtualModeCreateChildrenEventArgs(string nodeName)
        {
            NodeName = nodeName;
        }

        /// <summary>The parent node's name; null or empty for the root.</summary>
        public string NodeName { get; private set; }
        public IEnumerable<TreeViewVirtualNode> Children { get; set; }
    }

    public class UploadControlValidationSettings
    {
        public string[] AllowedFileExtensions { get; set; } = new string[0];
        public long MaxFileSize { get; set; }

        /// <summary>The error for a posted file, or null when the settings accept it.</summary>
        internal string Validate(HttpPostedFileBase file)
        {
            if (MaxFileSize > 0 && file.ContentLength > MaxFileSize)
                return "The file is too large.";
            if (AllowedFileExtensions.Length > 0 && !AllowedFileExtensions.Contains(Path.GetExtension(file.FileName), StringComparer.OrdinalIgnoreCase))
                return "The file type is not allowed.";
            return null;
        }
    }

    public class UploadedFile
    {
        private readonly HttpPostedFileBase _file;

        public UploadedFile(HttpPostedFileBase file)
        {
            _file = file;
        }

        public string FileName { get { return Path.GetFileName(_file.FileName); } }

        public void SaveAs(string fileName, bool allowOverwrite)
        {
            if (!allowOverwrite && File.Exists(fileName))
                throw new IOException("The file exists: " + fileName);
            _file.SaveAs(fileName);
        }
    }

    public class FileUploadCompleteEventArgs : EventArgs
    {
        public FileUploadCompleteEventArgs(UploadedFile uploadedFile, string errorText)
        {
            UploadedFile = uploadedFile;
            ErrorText = errorText;
            IsValid = errorText == null;
        }

        public UploadedFile UploadedFile { get; private set; }
        public bool IsValid { get; set; }
        public string ErrorText { get; set; }
        public string CallbackData { get; set; }
    }

    public static class ASPxWebControl
    {
        /// <summary>Asks Internet Explorer to render the page as the given version (X-UA-Compatible header).</summary>
        public static void SetIECompatibilityMode(int ieVersion)
        {
            HttpContext.Current.Response.AppendHeader("X-UA-Compatible", "IE=" + ieVersion);
        }

        public static void SetIECompatibilityModeEdge()
        {
            HttpContext.Current.Response.AppendHeader("X-UA-Compatible", "IE=edge");
        }
    }
}

