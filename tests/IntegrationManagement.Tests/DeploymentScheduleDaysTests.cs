using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Xpf.Editors;
using DevExpress.XtraScheduler;
using Seagull.IntegrationUI.Management.Properties;
using Seagull.IntegrationUI.Management.Utilities;
using Seagull.IntegrationUI.Management.ViewModels;
using Seagull.Services.Deployment;
using Xunit;
using IntegrationDeploymentServiceClient = Seagull.IntegrationUI.Management.Models.IntegrationDeploymentServiceClient;

namespace IntegrationManagement.Tests
{
    /// <summary>The days picker of the weekly and monthly schedule views: its checked days as the binding hands them to the model.</summary>
    [Collection("Service")]
    public class DeploymentScheduleDaysTests
    {
        public DeploymentScheduleDaysTests(RunningService service)
        {
        }

        [Fact]
        public void CheckedDaysReachTheSavedPlan()
        {
            var notification = DeploymentModelTests.UseServices();
            string name = "Days " + Guid.NewGuid().ToString("N");
            string path = Path.Combine(Path.GetTempPath(), name + ".btin");
            File.WriteAllText(path, new BarTender.Services.Integrations.IntegrationFile { Name = name, GUID = Guid.NewGuid() }.ToXML());
            var dialog = new AddDeploymentPlanViewModel { Name = name, DeploymentName = name, SourcePath = path };
            dialog.TargetServers.Clear();
            dialog.TargetServers.Add("127.0.0.1");
            var options = dialog.DeploymentScheduleOptionsViewModel;
            // The weekly page, as picking it sets the method (its setter also announces a WPF Visibility).
            options.DeploymentScheduleMethod = DeploymentScheduleMethod.OnSpecifiedDayOfWeek;

            // The check-box combo's EditValue, combined as the view's converter combines it (the converter is a WPF type
            // that Mono cannot load).
            var checkedDays = new List<object> { WeekDays.Monday, WeekDays.Wednesday, WeekDays.Friday };
            options.DaysOfWeek = (WeekDays)checkedDays.Cast<Enum>().Aggregate(EnumFlagHelper.Include);
            Assert.True(dialog.AddDeploymentPlan(), string.Join("\n", notification.Messages));

            var client = new IntegrationDeploymentServiceClient();
            var plan = Assert.Single(client.GetDeploymentPlanCollection(), p => p.Name == name);
            try
            {
                Assert.Equal(DaysOfTheWeek.Monday | DaysOfTheWeek.Wednesday | DaysOfTheWeek.Friday, plan.Deployments[0].DeploymentSchedule.Schedule.DaysOfWeek);
                // Opened for editing, the plan shows the same days.
                Assert.Equal(options.DaysOfWeek, new AddDeploymentPlanViewModel(plan, DeploymentPlanType.Edit).DeploymentScheduleOptionsViewModel.DaysOfWeek);
            }
            finally
            {
                client.RemoveDeploymentPlan(plan.GUID);
                File.Delete(path);
            }
        }

        [Fact]
        public void NoCheckedDayIsRefused()
        {
            DeploymentModelTests.UseServices();
            var options = new DeploymentScheduleOptionsViewModel();
            var e = new ValidationEventArgs(new List<object>());
            options.ValidateMultiSelect(e);
            Assert.False(e.IsValid);
            Assert.Equal(Resources.Deployment_ScheduleOptions_SelectAtLeastOne, e.ErrorContent);
        }
    }
}
