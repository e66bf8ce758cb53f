/*
 * Holds one instance of each model behind a lazily created singleton. The private constructor
 * builds all of them, ApplicationModel first, so its UPTK event subscriptions exist from the
 * moment Instance is first read. init then runs each model's init in turn, and Dispose releases
 * the models.
 */
using System;

namespace BrinoRex
{
	public class Models: IDisposable
	{
		private static Models _instance = null;
		private static readonly object _ctorlock = new object();

		public SecurityModel ModelSecurity {
			get { return _ModelSecurity; }
		}
		private SecurityModel _ModelSecurity;

		public ConfigurationModel ModelConfiguration {
			get { return _ModelConfiguration; }
		}
		private ConfigurationModel _ModelConfiguration;

		public ApplicationModel ModelApplication {
			get { return _ModelApplication; }
		}
		private ApplicationModel _ModelApplication;

		public DiagnosticModel ModelDiagnostic {
			get { return _ModelDiagnostic; }
		}
		private DiagnosticModel _ModelDiagnostic;

		public SysLogsModel ModelSysLogs {
			get { return _ModelSysLogs; }
		}
		private SysLogsModel _ModelSysLogs;

		public DateTimeModel ModelDateTime
		{
			get { return _ModelDateTime; }
		}
		private DateTimeModel _ModelDateTime;

        public BackupRestoreModel ModelBackupRestore
        {
            get { return _ModelBackupRestore; }
        }
        private BackupRestoreModel _ModelBackupRestore;

        public MaintenanceModel ModelMaintenance {
			get { return _ModelMaintenance; }
		}
		private MaintenanceModel _ModelMaintenance;


		public FirmwareModel ModelFirmware
		{
			get { return _ModelFirmware; }
		}
		private FirmwareModel _ModelFirmware;


		/// <summary>
		/// Private, so Instance is the only way to get a Models object.
		/// </summary>
		private Models()
		{
			_ModelApplication = new ApplicationModel();
			_ModelSecurity = new SecurityModel();
			_ModelConfiguration = new ConfigurationModel();
			_ModelDiagnostic = new DiagnosticModel();
			_ModelDateTime = new DateTimeModel();
			_ModelSysLogs = new SysLogsModel();
            _ModelBackupRestore = new BackupRestoreModel();
            _ModelMaintenance = new MaintenanceModel();
			_ModelFirmware = new FirmwareModel();
		}

		/// <summary>
		/// Must follow construction; starts with ApplicationModel, whose init sets STATE_NONE and
		/// raises ChangedStatus.
		/// </summary>
		public void init()
		{
			_ModelApplication.init();
			_ModelSecurity.init();
			_ModelConfiguration.init();
			_ModelDiagnostic.init();
			_ModelDateTime.init();
			_ModelSysLogs.init();
			_ModelFirmware.init();
		}

		/// <summary>
		/// Double-checked creation: the lock is taken only while _instance is still null, and the
		/// second test inside it stops a second thread from building another Models after the first
		/// one did.
		/// </summary>
		public static Models Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_ctorlock) {
						if (_instance == null) {
							_instance = new Models();
						}
					}
				}

				return _instance;
			}
		}

		/// <summary>
		/// Disposes each listed model that is not null, security first; ApplicationModel's Dispose
		/// only logs.
		/// </summary>
		public void Dispose() {
			if (_ModelSecurity != null)
				_ModelSecurity.Dispose();
			if (_ModelApplication != null)
				_ModelApplication.Dispose();
			if (_ModelConfiguration != null)
				_ModelConfiguration.Dispose();
			if (_ModelDateTime != null)
				_ModelDateTime.Dispose();
			if (_ModelDiagnostic != null)
				_ModelDiagnostic.Dispose();
			if (_ModelSysLogs != null)
				_ModelSysLogs.Dispose();
			if (_ModelFirmware != null)
				_ModelFirmware.Dispose();
		}
	}
}
