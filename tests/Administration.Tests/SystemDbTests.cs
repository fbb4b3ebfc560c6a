using System;
using System.Diagnostics;
using System.Linq;
using Caliburn.Micro;
using Ninject;
using Seagull.Administration.Common;
using Seagull.Administration.Common.Models;
using Seagull.Administration.Console;
using Seagull.Administration.Module.SystemDb.Models;
using Seagull.Administration.Module.SystemDb.ViewModels;
using Seagull.BtSystem;
using Seagull.BtSystem.DataAccess.SqlClient;
using Seagull.IO;
using Seagull.Wpf.Mvvm.Services;
using Xunit;

namespace Administration.Tests
{
    /// <summary>
    /// The System Database pages with their model; no System Database service runs here, so the model's
    /// service calls fail as they do on a machine where the service is stopped.
    /// </summary>
    public class SystemDbTests
    {
        private static IKernel Kernel()
        {
            var bootstrapper = new AppBootstrapper();
            bootstrapper.Configure(new string[0]);
            return bootstrapper.Kernel;
        }

        [Fact]
        public void SetupValuesAreKeptInTheirLimitsAndSavedToTheModel()
        {
            var kernel = Kernel();
            var service = new RunningService();
            var status = new SystemDbStatusModel(service);
            var model = new SystemDbModel(status);
            var page = new SystemDbSetupViewModel(model, model, service, status, kernel.Get<SharedDataModel>(),
                kernel.Get<SystemDatabaseWizardHelper>(), kernel.Get<IEventAggregator>());

            page.CacheSize = int.MaxValue;
            Assert.Equal(page.CacheMaximumSize, page.CacheSize);
            page.CacheSize = -1;
            Assert.Equal(page.CacheMinimumSize, page.CacheSize);

            page.LogToEventLog = true;
            page.EventLogTraceLevel = TraceLevel.Warning;
            Assert.True(page.HasDataChanged);
            page.Save();

            Assert.False(page.HasDataChanged);
            Assert.True(model.LogToEventLog);
            Assert.Equal(TraceLevel.Warning, model.EventLogTraceLevel);
            Assert.Equal(page.CacheSize, model.CacheSize);
        }

        [Fact]
        public void MaintenanceScheduleIsSavedToTheModelAndGoesToTheServiceTaskAndBack()
        {
            var kernel = Kernel();
            var service = new RunningService();
            var status = new SystemDbStatusModel(service);
            var model = new SystemDbModel(status);
            var page = new SystemDbMaintenanceViewModel(model, model, kernel.Get<SharedDataModel>(), model, service, status,
                kernel.Get<IFileNameService>(), kernel.Get<INotification>(), new FileAndPathValidator(),
                kernel.Get<SystemDatabaseWizardHelper>(), kernel.Get<IEventAggregator>());
            var start = new DateTime(1, 1, 1, 2, 30, 0);
            page.MaintenanceRecurrence = DataServiceMaintenanceTasksTaskFrequencyType.Weekly;
            page.MaintenanceDayOfWeek = DayOfWeek.Friday;
            page.MaintenanceStartTime = start;
            page.DeleteAfterAge = 3;
            page.DeleteAfterAgeUnit = PeriodUnitType.Months;
            page.Save();
            Assert.False(page.HasDataChanged);
            Assert.Equal(DayOfWeek.Friday, model.MaintenanceDayOfWeek);
            Assert.Equal(PeriodUnitType.Months, model.DeleteAfterAgeUnit);

            // The service's plan takes the task of Config.xml and gives it back to the page's model.
            var task = new DataServiceMaintenanceTasksTask
            {
                Type = DataServiceMaintenanceTasksTaskActionType.MoveToArchiveContinueOnError, OlderThan = 3, PeriodUnit = PeriodUnitType.Months,
                Schedule = new DataServiceMaintenanceTasksTaskSchedule
                {
                    Frequency = DataServiceMaintenanceTasksTaskFrequencyType.Weekly, DayOfWeek = DayOfWeek.Friday, DayOfWeekSpecified = true,
                    Time = start, TimeSpecified = true
                }
            };
            var plan = new DbMaintenanceInfo();
            plan.LoadFromTask(task);
            Assert.Equal(EMaintenanceTypes.BackupThenDelete, plan.PlanType);
            var back = new DataServiceMaintenanceTasksTask { Type = task.Type };
            plan.ExportToTask(back);
            Assert.Equal(DataServiceMaintenanceTasksTaskActionType.MoveToArchiveContinueOnError, back.Type);
            Assert.Equal(PeriodUnitType.Months, back.PeriodUnit);
            Assert.Equal(DayOfWeek.Friday, back.Schedule.DayOfWeek);
            Assert.True(back.Schedule.DayOfWeekSpecified);
            Assert.Equal(start, back.Schedule.Time);

            // A daily purge names no day; the model's default start applies while no time is set.
            plan = new DbMaintenanceInfo { PlanType = EMaintenanceTypes.DeleteRecords, Recurrence = EMaintenancePeriods.EMaintenancePeriodDays };
            plan.ExportToTask(back);
            Assert.Equal(DataServiceMaintenanceTasksTaskActionType.Delete, back.Type);
            Assert.Equal(DataServiceMaintenanceTasksTaskFrequencyType.Daily, back.Schedule.Frequency);
            Assert.False(back.Schedule.DayOfWeekSpecified);
            Assert.False(back.Schedule.TimeSpecified);
        }

        private class Sizes : ISystemDbSizeModel
        {
            public DatabaseSizeInfo DatabaseSizeInfo { get; set; }
        }

        [Fact]
        public void SizeCategoriesListTablesAndFilesAndChartOnlyTheFilledParts()
        {
            var info = new DatabaseSizeInfo { MessagesUsedBytes = 10, MessagesReservedBytes = 16, TemplateDataReservedBytes = 8, DocumentReservedBytes = 0,
                PrintJobUsedBytes = 5, PrintJobReservedBytes = 8, DatabaseSizeBytes = 4096, TransLogSizeBytes = 1024 };
            var page = new SystemDbSizeViewModel(new Sizes { DatabaseSizeInfo = info }, null);
            // The dialog's tree and chart take their rows when they are bound, before the sizes are read; reading them hands them the filled lists.
            var categories = page.Categories.ToList();
            var chart = page.ChartData;
            page.PropertyChanged += (s, e) => categories = e.PropertyName == "Categories" ? page.Categories.ToList() : categories;
            page.PropertyChanged += (s, e) => chart = e.PropertyName == "ChartData" ? page.ChartData : chart;
            page.RefreshData();

            Assert.Equal("SystemDbTables SystemDbFiles", string.Join(" ", categories.Select(c => c.Category)));
            var printJobs = categories[0].Items.Single(i => i.Category == SystemDbSizeItems.PrintJobTotal);
            Assert.Equal(8, printJobs.Reserved);
            Assert.Equal(3, printJobs.Items.Count);
            Assert.Equal("4096 1024", string.Join(" ", categories[1].Items.Select(i => i.Reserved)));
            Assert.Equal("ApplicationMessages PrintJobTemplateData", string.Join(" ", chart.Select(i => i.Category)));

            // The sizes are read from SQL Server; tables are classed by name, and a server that does not answer leaves them unread.
            Assert.Equal(0, SqlClassifier.Classify("MessageLog"));
            Assert.Equal(2, SqlClassifier.Classify("BtFormatBlobs"));
            Assert.Equal(-1, SqlClassifier.Classify("SystemData"));
            var unread = new DatabaseSizeInfo();
            Assert.False(new SqlClassifier("Data Source=localhost,1;Initial Catalog=BarTender;Connect Timeout=3").ReadDbSizeInfo(unread));
            Assert.Null(unread.MessagesReservedBytes);
        }
    }
}
