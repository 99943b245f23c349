/*
 * Registers the service's dependencies: a config class for each of the measurement, diagnostic and
 * alarm tasks, those three tasks as services, the measurement repository, the MVDS context
 * factory, and a string-keyed dictionary of detection unit status values.
 */
using System.Collections.Generic;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Abstractions.Data;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Config;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter
{
    public class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected DependencyFactory() { }

        protected override void OnInitialize()
        {
            this.RegisterConfig<ITaskMeasurementConfig, TaskMeasurementConfig>();
            this.RegisterConfig<ITaskDiagnosticConfig, TaskDiagnosticConfig>();
            this.RegisterConfig<ITaskAlarmConfig, TaskAlarmConfig>();

            this.RegisterService<TaskMeasurement>();
            this.RegisterService<TaskDiagnostic>();
            this.RegisterService<TaskAlarm>();

            this.RegisterType<IMarksmanMeasureDbRepository, MarksmanMeasureDbRepository>();
            this.RegisterType<IDbContextFactory<MVDSContext>, DbContextFactory>();

            // Unlike the types above, this dictionary is registered as a singleton, so everything
            // that resolves it gets the same instance.
            this.RegisterTypeAsSingleton<Dictionary<string, WellKnownDetectionUnitStatusType>>();
        }
    }
}
