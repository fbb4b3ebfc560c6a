using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Ninject;
using Seagull.Administration.Interfaces;
using Seagull.BtSystem.Support;
using Xunit;
using static Seagull.Security.Licensing;

namespace Wpf.Tests
{
    /// <summary>
    /// A console page as the modules write them: identity and editions set in the constructor, fields validated by
    /// private Validate{Property} methods.
    /// </summary>
    public class NamePage : AdministrationModuleScreenWithChangeTracking<NamePage>
    {
        private string _name = "valid";

        public NamePage() : this("A_Security", "1", "Names")
        {
        }

        public NamePage(string category, string sortKey, string pageId)
        {
            ChangeTrackingSuspended = true;
            Category = category;
            SortKey = sortKey;
            PageId = pageId;
            Editions = BarTenderEditions.Professional | BarTenderEditions.Automation;
            ChangeTrackingSuspended = false;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyOfPropertyChange(() => Name);
                HasDataChanged = true;
            }
        }

        private ValidationResult ValidateName()
        {
            return string.IsNullOrEmpty(Name) ? new ValidationResult("A name is required.") : ValidationResult.Success;
        }
    }

    public class AdministrationModuleScreenTests
    {
        private static AdministrationModuleContext Context(BtEdition edition, bool trial)
        {
            return new AdministrationModuleContext(new Dictionary<string, string[]>(), "Administration Console", edition, trial, true);
        }

        [Fact]
        public void ValidateMethodsDecideErrorsAndSave()
        {
            var page = new NamePage();
            Assert.False(page.HasErrors);
            Assert.False(page.CanSave);

            page.Name = "";

            Assert.True(page.HasErrors);
            Assert.False(page.IsValid);
            Assert.Equal("A name is required.", ((IDataErrorInfo)page)["Name"]);
            Assert.False(page.CanSave);

            page.Name = "Administrators";
            Assert.True(page.CanSave);
            Assert.Null(((IDataErrorInfo)page)["Name"]);

            page.Save();
            Assert.False(page.HasDataChanged);
        }

        [Fact]
        public void PagesAreEqualByCategorySortKeyAndPageId()
        {
            var page = new NamePage("A_Security", "1", "Names");
            var set = new HashSet<IAdministrationModule> { page };

            Assert.Contains(new NamePage("A_Security", "1", "Names"), set);
            Assert.False(page.Equals(new NamePage("A_Security", "1", "Other")));
            Assert.False(page.Equals(new NamePage("B_System Database", "1", "Names")));
            Assert.False(page.Equals((object)"Names"));
        }

        [Fact]
        public void InjectedContextDecidesTheLicence()
        {
            var kernel = new StandardKernel();
            kernel.Bind<AdministrationModuleContext>().ToConstant(Context(BtEdition.Professional, false));
            Assert.True(kernel.Get<NamePage>().IsLicensed);

            kernel = new StandardKernel();
            kernel.Bind<AdministrationModuleContext>().ToConstant(Context(BtEdition.Enterprise, false));
            Assert.False(kernel.Get<NamePage>().IsLicensed);

            var page = new NamePage { Context = Context(BtEdition.Professional, true) };
            Assert.False(page.IsLicensed);

            // No licence, as on this machine: the console maps it to no edition, which allows no page.
            page.Context = Context(BtEdition.None, false);
            Assert.False(page.IsLicensed);
        }

        [Fact]
        public void EditsMarkThePageChangedUntilAccepted()
        {
            var page = new NamePage();
            Assert.False(page.IsChanged);

            page.Name = "Operators";
            Assert.True(page.IsChanged);

            page.AcceptChanges();
            Assert.False(page.IsChanged);
        }
    }
}
