/*
 * Runs a modal dialog that collects a new encryption key name and its comments. It validates that
 * the name is present and not already used in a given list of keys, and returns a new
 * EncryptionKeyElement, or null on cancel. ShowDialog stores the existing keys for validation
 * before opening, activation clears the fields, and deactivation drops the stored keys. CanAccept
 * follows the validation error state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Ninject;
using System.ComponentModel.DataAnnotations;
using Seagull.Administration.Common;
using Seagull.Administration.Module.Security.Models;
using Seagull.Administration.Module.Security.Properties;
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Wpf.Controls.Views;
using Seagull.Wpf.Mvvm;
using System.Windows.Input;
using Seagull.Wpf.Controls.Events;

namespace Seagull.Administration.Module.Security.ViewModels
{
    public class NewEncryptionKeyViewModel : ScreenWithValidation<NewEncryptionKeyViewModel>
    {
        private IWindowManager _windowManager;

        private ICollection<EncryptionKeyViewModel> _existingKeys;
        private string _key;
        private string _comments;

        [Inject]
        public NewEncryptionKeyViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            DisplayName = Resources.NewEncryptionKeyViewModel_DisplayName;
        }

        public string Key
        {
            get { return _key; }
            set
            {
                if (value != _key)
                {
                    _key = value;
                    NotifyOfPropertyChange(() => Key);
                }
            }
        }

        public string Comments
        {
            get { return _comments; }
            set
            {
                if (value != _comments)
                {
                    _comments = value;
                    NotifyOfPropertyChange(() => Comments);
                }
            }
        }

        private ValidationResult ValidateKey()
        {
            // RequiredAttribute rejects null, empty and whitespace-only strings.
            var keyRequired = new RequiredAttribute() { ErrorMessage = Resources.NewEncryptionKeyViewModel_ValidateKey_KeyRequired };
            string key = Key;
            if (!keyRequired.IsValid(key))
            {
                return new ValidationResult(keyRequired.ErrorMessage);
            }
            // Uniqueness is checked only while existing keys are set, which is between ShowDialog
            // and deactivation.
            if (_existingKeys != null && EncryptionKeyExists(key))
            {
                return new ValidationResult(String.Format(Resources.NewEncryptionKeyViewModel_ValidateKey_KeyAlreadyDefined, key));
            }

            return ValidationResult.Success;
        }


        private bool EncryptionKeyExists(string key)
        {
            // The comparison is ordinal and case-sensitive, so "Key1" and "key1" count as
            // different names.
            return _existingKeys.Where(k => k.KeyName == key).Any();
        }

        public void Accept()
        {
            // A true result makes ShowDialog return a new element built from the entered values.
            TryClose(true);
        }

        public Boolean CanAccept
        {
            get { return !HasErrors; }
        }

        /// <summary>
        /// CanAccept is re-announced each time a column's error is computed, so the accept command
        /// enables and disables with validation.
        /// </summary>
        protected override void OnColumnError(string columnName, ref string error)
        {
            base.OnColumnError(columnName, ref error);
            // Notify of changes to enabling commands
            NotifyOfPropertyChange(() => CanAccept);
        }

        public void Cancel()
        {
            TryClose(false);
        }

        [Localizable(false)]
        public EncryptionKeyElement ShowDialog(ICollection<EncryptionKeyViewModel> existingKeys)
        {
            // FindResource throws if no resource named DialogWindowStyle is in scope.
            var style = (Style)Application.Current.FindResource("DialogWindowStyle");
            var settings = new Dictionary<string, object>
            {
                { "ShowInTaskbar", false },
                { "Style", style }
            };
            // Set before the window opens, so validation during the dialog can see it.
            _existingKeys = existingKeys;
            if (_windowManager.ShowDialog(this, null, settings) == true)
            {
                // Key and Comments are read after closing but before the next activation clears
                // them.
                return new EncryptionKeyElement(this.Key, this.Comments);
            }
            return null;
        }

        protected override void OnActivate()
        {
            // Clears values left from an earlier showing, so each dialog starts blank.
            Key = null;
            Comments = null; 
            base.OnActivate();
        }

        protected override void OnDeactivate(bool close)
        {
            // Releases the caller's collection after each showing.
            _existingKeys = null;
            base.OnDeactivate(close);
        }
    }
}
