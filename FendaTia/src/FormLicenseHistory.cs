/*
 * Shows a dialog that fetches the scratch-card pre-activation history inside a waiting window,
 * shows it a page at a time in a grid, exports every row to CSV, and opens the accepted licence
 * agreement for the selected row. The Load handler calls applyLocalization, which calls
 * getDataSource. That method runs PreActivationHistoryWorker and fills three collections in the
 * same order: mDataTable with all rows, mPaginatedDataTable with the current page, and licenseSNs
 * with one serial per row. The page buttons change mCurrentPage, rebuild the page table through
 * pageUpDownHelper, and then refresh the label and buttons. Because rows, serials and the page
 * offset share one order, a grid row on any page can be mapped back to its serial number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using FendaTia.JSONElements;
using FendaTia.Licenses;
using FendaTia.BelbedexHttp;
using ZalneTro;
using USharpShared;

namespace FendaTia
{
	/// <summary>
	/// Dialog listing scratch-card pre-activations page by page, with CSV export and opening of the
	/// accepted licence agreement for the selected row.
	/// </summary>
	public class FormLicenseHistory : LocalizableForm
	{
		/// <summary>
		/// Pairs a date text with an event text.
		/// </summary>
		private class eventInfo
		{
			public string EventDate = "";

			public string Event = "";

			public eventInfo(string theEventDate, string theEvent)
			{
				EventDate = theEventDate;
				Event = theEvent;
			}
		}

		/// <summary>
		/// Rows per page when the caller does not pass pageSize.
		/// </summary>
		private const int DEFAULT_PAGE_SIZE = 12;

		/// <summary>
		/// Zero-based index of the shown page. The label shows it plus one.
		/// </summary>
		private int mCurrentPage;

		private int mPageSize = DEFAULT_PAGE_SIZE;

		/// <summary>
		/// Set in getDataSource. It stays 1 until then, and also when there are no rows.
		/// </summary>
		private int mTotPages = 1;

		private string mTitle = T.getText("STR_LICENSE_USAGE_HISTORY");

		/// <summary>
		/// Holds every fetched row in the order the server returned them. Paging and CSV export
		/// read from it.
		/// </summary>
		private DataTable mDataTable = new DataTable();

		/// <summary>
		/// Holds only the current page's rows and is the grid's data source.
		/// </summary>
		private DataTable mPaginatedDataTable = new DataTable();

		/// <summary>
		/// Its language field picks which agreement URL EulaLoadWorker opens.
		/// </summary>
		private JSONAdministrator mUser;

		/// <summary>
		/// One serial per row of mDataTable, in the same order, so a row index maps directly to its
		/// serial.
		/// </summary>
		private List<string> licenseSNs = new List<string>();

		private IContainer components;

		private Panel panelLogin;

		private Label lblTitle;

		private PictureBox pictureBox3;

		private DataGridView dgvHistory;

		private StyledLabel1 labelPageInfo;

		private ComboBox cbFilter;

		private StyledLabel1 labelShow;

		private Button buttonPageDown;

		private Button buttonPageUp;

		private Button buttonCSV;

		private StyledButton1 btnShowEULA;

		/// <summary>
		/// Only stores the settings. No data is fetched until the form's Load event.
		/// </summary>
		public FormLicenseHistory(JSONAdministrator user, string title = "", int pageSize = DEFAULT_PAGE_SIZE, bool showIconOnTitleBar = true, Icon customIcon = null) : base(showIconOnTitleBar, customIcon, true, null)
		{
			InitializeComponent();
			mPageSize = pageSize;
			// An empty title keeps the localized default.
			if (title != string.Empty)
			{
				mTitle = title;
			}
			mUser = user;
			// Abort is reported unless something later changes the result.
			base.DialogResult = DialogResult.Abort;
		}

		/// <summary>
		/// All setup, including the network fetch, starts from this handler.
		/// </summary>
		private void FormPreActivationHistory_Load(object sender, EventArgs e)
		{
			applyLocalization();
		}

		/// <summary>
		/// Adds the columns, runs the fetch worker behind a waiting window, and fills both tables
		/// and the serial list. It returns the page table for binding. Columns are added here, so
		/// the method is called once, from applyLocalization.
		/// </summary>
		private DataTable getDataSource()
		{
			List<JSONPreActivationLogEntry> entries = null;
			string[] columnNames = new string[2]
			{
				T.getText("STR_DATE"),
				T.getText("STR_EVENT")
			};
			// Each column is built twice because a DataColumn can belong to only one DataTable.
			// Both tables get the same names and order so ItemArray copies line up.
			DataColumn[] array2 = new DataColumn[1];
			DataColumn[] array3 = new DataColumn[1];
			for (int i = 0; i < columnNames.Length; i++)
			{
				DataColumn dataColumn = new DataColumn();
				dataColumn.DataType = Type.GetType("System.String");
				dataColumn.ColumnName = columnNames[i];
				dataColumn.ReadOnly = false;
				dataColumn.Unique = false;
				mDataTable.Columns.Add(dataColumn);
				DataColumn dataColumn2 = new DataColumn();
				dataColumn2.DataType = Type.GetType("System.String");
				dataColumn2.ColumnName = columnNames[i];
				dataColumn2.ReadOnly = false;
				dataColumn2.Unique = false;
				mPaginatedDataTable.Columns.Add(dataColumn2);
			}
			licenseSNs.Clear();
			try
			{
				// The worker ignores its arguments, so an empty array is passed, wrapped in
				// another array.
				object arguments = new object[0];
				using (new CenterWinDialog(this))
				{
					// WaitWindow.Show runs the worker and returns whatever the worker placed in
					// e.Result, here a list of log entries.
					entries = (List<JSONPreActivationLogEntry>)(object)WaitWindow.Show(PreActivationHistoryWorker, T.getText("STR_CONNECTING"), true, new object[1] { arguments });
				}
				int rowIndex = 0;
				if (entries != null)
				{
					foreach (JSONPreActivationLogEntry entry in entries)
					{
						string[] textArgs = new string[1]
						{
							entry.SKU_SERIAL_NUMBER
						};
						// The timestamp is converted to local time, and the event text is a
						// localized string that includes the serial. The same values go into both
						// tables as separate rows.
						object[] rowValues = new object[2]
						{
							FendaTia.Licenses.LicenseManager.convertToLocalTime(entry.PREACTIVATION_TS),
							T.getText("STR_CARD_PRE_ACTIVATED", textArgs)
						};
						mDataTable.Rows.Add(rowValues);
						// Only rows with index in [page*size, (page+1)*size) go to the visible
						// table. With page 1 and size 12 that is rows 12 to 23. mDataTable keeps
						// every row for paging and export.
						if (rowIndex < (mCurrentPage + 1) * mPageSize && rowIndex >= mCurrentPage * mPageSize)
						{
							mPaginatedDataTable.Rows.Add(rowValues);
						}
						// Appended once per entry, alongside the matching mDataTable row.
						licenseSNs.Add(entry.SKU_SERIAL_NUMBER);
						rowIndex++;
					}
				}
				// Ceiling division, and fewer rows than a page, including none, still counts as
				// one page. For example, 25 rows at size 12 give 3 pages.
				mTotPages = ((rowIndex < mPageSize) ? 1 : ((rowIndex + mPageSize - 1) / mPageSize));
			}
			catch (Exception ex)
			{
				// On failure the tables keep only the rows added before the error.
				manageHttpException(ex);
			}
			return mPaginatedDataTable;
		}

		/// <summary>
		/// Runs inside the waiting window and blocks on the async request until it returns. An
		/// unsuccessful response yields an empty list, so the grid shows no rows and no message
		/// appears.
		/// </summary>
		private void PreActivationHistoryWorker(object sender, WaitWindowEventArgs e)
		{
			JSONHttpResponse jSONHttpResponse = new JSONHttpResponse();
			List<JSONPreActivationLogEntry> entries = new List<JSONPreActivationLogEntry>();
			jSONHttpResponse = BelbedexCloudLicense.GetPreActivationHistory().GetAwaiter().GetResult();
			if (jSONHttpResponse.isSuccess())
			{
				entries = jSONHttpResponse.getDataAsObject<List<JSONPreActivationLogEntry>>();
			}
			e.Result = entries;
		}

		private void applyLocalization()
		{
			lblTitle.Text = mTitle.ToUpper();
			labelShow.Text = T.getText("STR_SHOW");
			btnShowEULA.Text = T.getText("STR_SHOW_EULA");
			// The filter holds a single entry, which is selected at once.
			cbFilter.Items.Add(T.getText("STR_SCRATCH_CARD_PRE_ACTIVATION_TITLE"));
			cbFilter.SelectedIndex = 0;
			dgvHistory.Font = new Font("Dosis", 10f);
			// This call performs the fetch. The column sizing below relies on the columns that
			// getDataSource creates.
			dgvHistory.DataSource = getDataSource();
			// Every column but the last sizes to its content, and the last fills the remaining
			// width.
			for (int i = 0; i < dgvHistory.Columns.Count - 1; i++)
			{
				dgvHistory.Columns[i].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			}
			dgvHistory.Columns[dgvHistory.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			dgvHistory.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			// Runs after getDataSource has set mTotPages, so the label and buttons reflect the
			// real page count.
			updatePaginationStatus();
			HideTitlebarIcon(this, true);
		}

		private void updatePaginationStatus()
		{
			// Both numbers are one-based for display. For example, mCurrentPage 0 with 3 pages
			// gives the arguments "1" and "3".
			string[] pageArgs = new string[2]
			{
				(mCurrentPage + 1).ToString(),
				mTotPages.ToString()
			};
			labelPageInfo.Text = T.getText("STR_PAGE", pageArgs);
			// Buttons are enabled by the page bounds, and disabled ones get a separate back
			// colour.
			buttonPageDown.Enabled = mCurrentPage > 0;
			buttonPageUp.Enabled = mCurrentPage < mTotPages - 1;
			if (buttonPageDown.Enabled)
			{
				buttonPageDown.BackColor = Color.White;
			}
			else
			{
				buttonPageDown.BackColor = Color.FromArgb(11513775);
			}
			if (buttonPageUp.Enabled)
			{
				buttonPageUp.BackColor = Color.White;
			}
			else
			{
				buttonPageUp.BackColor = Color.FromArgb(11513775);
			}
			// Showing the agreement needs a selected row.
			btnShowEULA.Enabled = dgvHistory.SelectedRows.Count > 0;
		}

		/// <summary>
		/// Every exception produces the same generic server-error message. The exception's details
		/// are not shown.
		/// </summary>
		private void manageHttpException(Exception ex)
		{
			FFMessageBox.Show(this, T.getText("STR_SERVER_ERROR"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// The page changes first, then the grid repaints, and then the label and buttons are
		/// updated from the new mCurrentPage.
		/// </summary>
		private void buttonPageDown_Click(object sender, EventArgs e)
		{
			pageDown();
			dgvHistory.Refresh();
			updatePaginationStatus();
		}

		private void buttonPageUp_Click(object sender, EventArgs e)
		{
			pageUp();
			dgvHistory.Refresh();
			updatePaginationStatus();
		}

		private void pageUp()
		{
			if (mCurrentPage < mTotPages)
			{
				mCurrentPage++;
			}
			pageUpDownHelper();
		}

		private void pageDown()
		{
			if (mCurrentPage > 0)
			{
				mCurrentPage--;
			}
			pageUpDownHelper();
		}

		/// <summary>
		/// Scans the whole of mDataTable on each call. With size 12 and mCurrentPage 2, it copies
		/// rows 24 to 35. Rebinding the data source makes the grid show the new rows.
		/// </summary>
		private void pageUpDownHelper()
		{
			// The visible page is rebuilt from the full table on every page change.
			mPaginatedDataTable.Rows.Clear();
			int rowIndex = 0;
			foreach (DataRow row in mDataTable.Rows)
			{
				if (rowIndex < (mCurrentPage + 1) * mPageSize && rowIndex >= mCurrentPage * mPageSize)
				{
					// ItemArray copies the values into a new row, because a DataRow can belong to
					// only one table.
					mPaginatedDataTable.Rows.Add(row.ItemArray);
				}
				rowIndex++;
			}
			dgvHistory.DataSource = mPaginatedDataTable;
		}

		private void buttonCSV_Click(object sender, EventArgs e)
		{
			// Concatenates the year, month and day numbers with no padding or separators. The
			// string conversion happens at the month, so everything that follows is appended as
			// text.
			string dateStamp = DateTime.Now.Year + DateTime.Now.Month.ToString() + DateTime.Now.Day;
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.OverwritePrompt = true;
			saveFileDialog.FileName = T.getText("STR_PREACTIVATION") + dateStamp + ".csv";
			saveFileDialog.DefaultExt = "csv";
			saveFileDialog.Filter = T.getText("STR_CSV_FILES") + " (*.csv)|*.csv|" + T.getText("STR_ALL_FILES") + " (*.*)|*.*";
			// Cancelling the dialog returns without touching any file.
			if (saveFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			string fileName = saveFileDialog.FileName;
			// Columns exist only after the data source has been built. Without them the export
			// ends without writing.
			if (mDataTable.Columns.Count == 0)
			{
				return;
			}
			using (Stream stream = File.OpenWrite(fileName))
			{
				// File.OpenWrite does not truncate, so without this a shorter export would keep
				// trailing bytes of the old file.
				stream.SetLength(0L);
				using (StreamWriter streamWriter = new StreamWriter(stream))
				{
					streamWriter.WriteLine(T.getText("STR_DATE") + ";" + T.getText("STR_EVENT"));
					// Exports every fetched row, not only the visible page.
					foreach (DataRow row in mDataTable.Rows)
					{
						// Each cell is wrapped in double quotes and cells are separated by
						// semicolons, matching the header.
						string s = string.Join(";", row.ItemArray.Select((object cell) => "\"" + cell?.ToString() + "\"").ToArray());
						streamWriter.WriteLine(s);
					}
					streamWriter.Flush();
				}
			}
		}

		/// <summary>
		/// Keeps the agreement button in step with the selection as the user moves through the
		/// grid.
		/// </summary>
		private void dgvHistory_SelectionChanged(object sender, EventArgs e)
		{
			btnShowEULA.Enabled = dgvHistory.SelectedRows.Count > 0;
		}

		private void btnShowEULA_Click(object sender, EventArgs e)
		{
			using (new CenterWinDialog(this))
			{
				try
				{
					// licenseSNs follows the order of mDataTable, so the grid row is turned into a
					// list index by adding the page offset. With page size 12 on the second page
					// (mCurrentPage 1), grid row 3 maps to index 15.
					if (!(bool)WaitWindow.Show(EulaLoadWorker, T.getText("STR_EULA_CHECKING"), true, licenseSNs.ElementAt(mCurrentPage * mPageSize + dgvHistory.SelectedRows[0].Index)))
					{
						FFMessageBox.Show(this, T.getText("STR_UNABLE_TO_SHOW_EULA_FOR_THIS_RECORD"), T.getText("STR_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}
				catch (Exception ex)
				{
					manageHttpException(ex);
				}
			}
		}

		/// <summary>
		/// Checks the agreement status for the serial passed as the first argument. For each
		/// approval marked as applied, it fetches the statement list and opens a URL for each
		/// statement. e.Result becomes true if at least one URL was opened, and one request can
		/// open several URLs.
		/// </summary>
		private void EulaLoadWorker(object sender, WaitWindowEventArgs e)
		{
			bool eulaOpened = false;
			// The worker receives its arguments as a list, and the serial number is the first
			// item.
			string sku_serial_number = (string)((List<object>)e.Arguments)[0];
			// Pauses this worker thread for one second before querying.
			Thread.Sleep(1000);
			JSONHttpResponse jSONHttpResponse = BelbedexCloudLicense.CheckEULAStatus(sku_serial_number).GetAwaiter().GetResult();
			if (jSONHttpResponse.isSuccess())
			{
				List<JSONEULAApprovalStatus> approvals = jSONHttpResponse.getDataAsObject<List<JSONEULAApprovalStatus>>();
				if (approvals.Count > 0)
				{
					foreach (JSONEULAApprovalStatus approval in approvals)
					{
						// Only approvals marked "1" lead to fetching and opening the agreement.
						if (!(approval.is_applyed == "1"))
						{
							continue;
						}
						// The statement list is requested again for each applied approval, not
						// only once.
						JSONHttpResponse jSONHttpResponse2 = BelbedexCloudLicense.GetEULAList(sku_serial_number).GetAwaiter().GetResult();
						if (!jSONHttpResponse2.isSuccess())
						{
							continue;
						}
						foreach (JSONEULAStatement statement in jSONHttpResponse2.getDataAsObject<List<JSONEULAStatement>>())
						{
							Dictionary<string, string> dictionary = statement.toDictionary();
							string value = "";
							// Takes the first two characters of the language, so the language
							// string must be at least two characters long.
							string arg = mUser.language.Substring(0, 2).ToUpper();
							// The key suffix is the first two letters of the user's language,
							// upper-cased, so "it-IT" looks up "STM_URL_IT". A missing or empty
							// entry falls back to the English URL.
							if (dictionary.TryGetValue("STM_URL_" + arg, out value) && !string.IsNullOrEmpty(value))
							{
								SharedGlobal.GoToSite(dictionary["STM_URL_" + arg]);
								eulaOpened = true;
							}
							else if (!string.IsNullOrEmpty(dictionary["STM_URL_EN"]))
							{
								SharedGlobal.GoToSite(dictionary["STM_URL_EN"]);
								eulaOpened = true;
							}
						}
					}
				}
				e.Result = eulaOpened;
			}
		}

		/// <summary>
		/// Releases the designer's component container before the base form is disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout and connects the Load, button Click and grid SelectionChanged handlers
		/// that drive the rest of the form.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FendaTia.FormLicenseHistory));
			this.panelLogin = new System.Windows.Forms.Panel();
			this.btnShowEULA = new ZalneTro.StyledButton1();
			this.buttonCSV = new System.Windows.Forms.Button();
			this.labelPageInfo = new ZalneTro.StyledLabel1();
			this.buttonPageDown = new System.Windows.Forms.Button();
			this.buttonPageUp = new System.Windows.Forms.Button();
			this.cbFilter = new System.Windows.Forms.ComboBox();
			this.labelShow = new ZalneTro.StyledLabel1();
			this.dgvHistory = new System.Windows.Forms.DataGridView();
			this.pictureBox3 = new System.Windows.Forms.PictureBox();
			this.lblTitle = new System.Windows.Forms.Label();
			this.panelLogin.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.dgvHistory).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.pictureBox3).BeginInit();
			base.SuspendLayout();
			this.panelLogin.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.panelLogin.Controls.Add(this.btnShowEULA);
			this.panelLogin.Controls.Add(this.buttonCSV);
			this.panelLogin.Controls.Add(this.labelPageInfo);
			this.panelLogin.Controls.Add(this.buttonPageDown);
			this.panelLogin.Controls.Add(this.buttonPageUp);
			this.panelLogin.Controls.Add(this.cbFilter);
			this.panelLogin.Controls.Add(this.labelShow);
			this.panelLogin.Controls.Add(this.dgvHistory);
			this.panelLogin.Controls.Add(this.pictureBox3);
			this.panelLogin.Controls.Add(this.lblTitle);
			this.panelLogin.Location = new System.Drawing.Point(11, 11);
			this.panelLogin.Margin = new System.Windows.Forms.Padding(2);
			this.panelLogin.Name = "panelLogin";
			this.panelLogin.Size = new System.Drawing.Size(568, 502);
			this.panelLogin.TabIndex = 3;
			this.btnShowEULA.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.btnShowEULA.BackColor = System.Drawing.Color.LightGray;
			this.btnShowEULA.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(13, 203, 245);
			this.btnShowEULA.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnShowEULA.Font = new System.Drawing.Font("Dosis", 10f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.btnShowEULA.ForeColor = System.Drawing.Color.Black;
			this.btnShowEULA.Location = new System.Drawing.Point(13, 439);
			this.btnShowEULA.Name = "btnShowEULA";
			this.btnShowEULA.Size = new System.Drawing.Size(218, 49);
			this.btnShowEULA.TabIndex = 162;
			this.btnShowEULA.Text = "Show EULA";
			this.btnShowEULA.UseVisualStyleBackColor = false;
			this.btnShowEULA.Click += new System.EventHandler(btnShowEULA_Click);
			this.buttonCSV.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.buttonCSV.BackgroundImage = (System.Drawing.Image)componentResourceManager.GetObject("buttonCSV.BackgroundImage");
			this.buttonCSV.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.buttonCSV.Location = new System.Drawing.Point(526, 394);
			this.buttonCSV.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
			this.buttonCSV.Name = "buttonCSV";
			this.buttonCSV.Size = new System.Drawing.Size(32, 32);
			this.buttonCSV.TabIndex = 161;
			this.buttonCSV.UseVisualStyleBackColor = true;
			this.buttonCSV.Click += new System.EventHandler(buttonCSV_Click);
			this.labelPageInfo.AutoSize = true;
			this.labelPageInfo.Font = new System.Drawing.Font("Dosis", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.labelPageInfo.Location = new System.Drawing.Point(330, 397);
			this.labelPageInfo.Name = "labelPageInfo";
			this.labelPageInfo.Size = new System.Drawing.Size(95, 26);
			this.labelPageInfo.TabIndex = 159;
			this.labelPageInfo.Text = "Page 1/100";
			this.buttonPageDown.BackgroundImage = FendaTia.Properties.Resources.single_arrow_left;
			this.buttonPageDown.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.buttonPageDown.Location = new System.Drawing.Point(445, 394);
			this.buttonPageDown.Name = "buttonPageDown";
			this.buttonPageDown.Size = new System.Drawing.Size(32, 32);
			this.buttonPageDown.TabIndex = 158;
			this.buttonPageDown.UseVisualStyleBackColor = true;
			this.buttonPageDown.Click += new System.EventHandler(buttonPageDown_Click);
			this.buttonPageUp.BackgroundImage = FendaTia.Properties.Resources.single_arrow_right;
			this.buttonPageUp.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.buttonPageUp.Location = new System.Drawing.Point(483, 394);
			this.buttonPageUp.Name = "buttonPageUp";
			this.buttonPageUp.Size = new System.Drawing.Size(32, 32);
			this.buttonPageUp.TabIndex = 157;
			this.buttonPageUp.UseVisualStyleBackColor = true;
			this.buttonPageUp.Click += new System.EventHandler(buttonPageUp_Click);
			this.cbFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFilter.Font = new System.Drawing.Font("Dosis", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.cbFilter.FormattingEnabled = true;
			this.cbFilter.Location = new System.Drawing.Point(74, 391);
			this.cbFilter.Name = "cbFilter";
			this.cbFilter.Size = new System.Drawing.Size(241, 34);
			this.cbFilter.TabIndex = 156;
			this.labelShow.AutoSize = true;
			this.labelShow.Font = new System.Drawing.Font("Dosis", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.labelShow.Location = new System.Drawing.Point(13, 394);
			this.labelShow.Name = "labelShow";
			this.labelShow.Size = new System.Drawing.Size(54, 26);
			this.labelShow.TabIndex = 155;
			this.labelShow.Text = "Show";
			this.dgvHistory.AllowUserToAddRows = false;
			this.dgvHistory.AllowUserToDeleteRows = false;
			this.dgvHistory.AllowUserToResizeColumns = false;
			this.dgvHistory.AllowUserToResizeRows = false;
			this.dgvHistory.ColumnHeadersHeight = 29;
			this.dgvHistory.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			this.dgvHistory.Location = new System.Drawing.Point(13, 50);
			this.dgvHistory.MultiSelect = false;
			this.dgvHistory.Name = "dgvHistory";
			this.dgvHistory.ReadOnly = true;
			this.dgvHistory.RowHeadersWidth = 51;
			this.dgvHistory.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgvHistory.Size = new System.Drawing.Size(545, 335);
			this.dgvHistory.TabIndex = 20;
			this.dgvHistory.SelectionChanged += new System.EventHandler(dgvHistory_SelectionChanged);
			this.pictureBox3.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.pictureBox3.BackgroundImage = FendaTia.Properties.Resources.belbedex_logo;
			this.pictureBox3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.pictureBox3.Location = new System.Drawing.Point(495, 455);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new System.Drawing.Size(70, 33);
			this.pictureBox3.TabIndex = 9;
			this.pictureBox3.TabStop = false;
			this.lblTitle.Font = new System.Drawing.Font("Dosis", 15.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblTitle.Location = new System.Drawing.Point(12, 2);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(546, 39);
			this.lblTitle.TabIndex = 7;
			this.lblTitle.Text = "LICENSE USAGE HISTORY";
			this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.ControlLightLight;
			base.ClientSize = new System.Drawing.Size(592, 524);
			base.Controls.Add(this.panelLogin);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			base.Margin = new System.Windows.Forms.Padding(2);
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(550, 360);
			base.Name = "FormLicenseHistory";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(FormPreActivationHistory_Load);
			this.panelLogin.ResumeLayout(false);
			this.panelLogin.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.dgvHistory).EndInit();
			((System.ComponentModel.ISupportInitialize)this.pictureBox3).EndInit();
			base.ResumeLayout(false);
		}
	}
}
