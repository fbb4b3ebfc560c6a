/*
 * Presents one stored encryption key as read-only properties that read through to the wrapped
 * EncryptionKeyElement, with the creation date parsed from its text form on first read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using Seagull.Framework.Utility;
using Seagull.Security;
using System.ComponentModel.DataAnnotations;
using Seagull.Administration.Common;
using Seagull.Administration.Module.Security.Models;
using Seagull.Administration.Module.Security.Properties;
using Seagull.Wpf.Mvvm;

namespace Seagull.Administration.Module.Security.ViewModels
{
    // Encryption Key List item
    // There is one instance of this for each encryption key
    public class EncryptionKeyViewModel : PropertyChangedBaseWithChangeTracking
    {
        private DateTime? _creationDate;

        public EncryptionKeyViewModel(EncryptionKeyElement encryptionKeyElement)
        {
            // Suspended so that assigning the element does not mark the item as changed.
            ChangeTrackingSuspended = true;
            KeyElement = encryptionKeyElement;
            ChangeTrackingSuspended = false;
        }

        #region Accessors

        public string Method
        {
            get { return KeyElement.Method; }
        }

        public DateTime? CreationDate
        {
            get
            {
                // The parsed date is cached after the first successful parse; a failed parse
                // leaves the field empty, so the next read parses again and returns null again.
                if (!_creationDate.HasValue)
                {
                    DateTime newValue;
                    // Parses using the current culture's date rules.
                    if (DateTime.TryParse(KeyElement.CreationDate, out newValue))
                    {
                        _creationDate = newValue;
                    }
                    else
                    {
                        _creationDate = null;
                    }
                }
                return _creationDate;
            }
        }

        public string KeyName
        {
            get { return KeyElement.EncryptionKeyName; }
        }

        public string Comments
        {
            get { return KeyElement.Comments; }
        }

        public string Key
        {
            get { return KeyElement.KeyData; }
        }

        /// <summary>
        /// The private setter fixes the element at construction; every accessor reads its current
        /// values live.
        /// </summary>
        public EncryptionKeyElement KeyElement { get; private set; }

        #endregion

    }
}
