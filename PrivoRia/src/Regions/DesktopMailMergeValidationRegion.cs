/*
 * Validates mail-merge recipient data for an Outlook message and shows the problems as a Snap
 * report inside the message window. The data comes either from the message's Outlook recipients or
 * from an imported CSV or spreadsheet file. BEFOREFORMSHOW links the form to the inspector's
 * template wrapper, whose initialized event puts the form into Outlook mode. ImportCSV loads a
 * file, switches to CSV mode and validates. PREVIEW_ValidateTemplateEmail checks the subject, the
 * recipients, the report's shapes and the login state. Validation fills ValidationErrors, and the
 * report is built only after its template raises DocumentLoaded, so loading must come before
 * generation. The shared state is MailMergeMode, ActiveDataSourceInfo, CSVEmailFieldName and one
 * of ExcelDataTable (parsed CSV) or ExcelDataView (spreadsheet).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AddinExpress.OL;
using TorneLin;
using RenvaZo.Objects;
using PrivoRia.Objects;
using DevExpress.DataAccess.Excel;
using DevExpress.DataAccess.Native.Excel;
using DevExpress.Snap;
using DevExpress.Snap.Core.API;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraSpellChecker;
using Microsoft.Office.Interop.Outlook;
using TracerX;
using DataView = DevExpress.DataAccess.Native.Excel.DataView;
using Exception = System.Exception;
using FieldInfo = DevExpress.DataAccess.Excel.FieldInfo;
using MailMergeRecipients = RenvaZo.Objects.MailMergeRecipients;
using Point = System.Drawing.Point;
using Shape = DevExpress.XtraRichEdit.API.Native.Shape;
using Table = DevExpress.XtraRichEdit.API.Native.Table;
using TableCell = DevExpress.XtraRichEdit.API.Native.TableCell;
using TableRow = DevExpress.XtraRichEdit.API.Native.TableRow;
using Word = Microsoft.Office.Interop.Word;

namespace PrivoRia.Regions
{
	/// <summary>
	/// Form region hosted in an Outlook inspector. One instance holds the validation state and
	/// report for a single message being composed.
	/// </summary>
	public class DesktopMailMergeValidationRegion : ADXOlForm
	{
		/// <summary>
		/// Taken from AddinModule.CurrentInstance in the constructor. Supplies the base directory
		/// for the report template, the Outlook session for Send/Receive and recipient resets, and
		/// the account status checked before sending.
		/// </summary>
		private AddinModule addinModule;
		private System.ComponentModel.IContainer components;
		private SpellChecker spellChecker1;
		/// <summary>
		/// The one Excel data source reused by every import. ImportCSV overwrites its FileName,
		/// SourceOptions and Schema, and its list becomes ExcelDataView for spreadsheet files.
		/// </summary>
		private ExcelDataSource excelDataSource1;
		/// <summary>
		/// Snap editor that displays the validation report. REPORT_Initialize and
		/// SERVICE_SetMailMergeMode rebind its data sources before each report or mode change.
		/// </summary>
		private SnapControl ValidationReportControl;

		/// <summary>
		/// Starts in Outlook mode with an empty error list. The Outlook data source itself is only
		/// created later, by Initialize or SERVICE_SetMailMergeMode.
		/// </summary>
		public DesktopMailMergeValidationRegion()
		{
			InitializeComponent();
			this.MailMergeMode = MailMergeSender.MailMergeModes.Outlook;
			ValidationErrors = new List<ValidationError>();
			addinModule = AddinModule.CurrentInstance;
		}

		/// <summary>
		/// Runs when the template wrapper signals it has initialized. It replaces any earlier
		/// Outlook source with a new, empty recipient collection and makes that the active source.
		/// </summary>
		internal void Initialize()
		{
			MailMergeMode = MailMergeSender.MailMergeModes.Outlook;
			MailMergeRecipients mailMergeRecipients = new MailMergeRecipients(null);
			// The source is named with the mode's string, "Outlook". REPORT_Initialize sets the
			// visual DataSourceName from MailMergeMode.ToString(), so the two names must stay
			// equal.
			OutlookDataSourceInfo = new DataSourceInfo(MailMergeSender.MailMergeModes.Outlook.ToString(), mailMergeRecipients);
			OutlookDataSourceInfo.DataSource = mailMergeRecipients;

			ActiveDataSourceInfo = OutlookDataSourceInfo;
			// Refreshes the record count so the editor reflects the empty collection that was just
			// attached.
			ValidationReportControl.Options.SnapMailMergeVisualOptions.RefreshRecordCount();
		}

		/// <summary>
		/// Set in BEFOREFORMSHOW and null when the inspector has no
		/// DesktopMailMergeTemplateWrapper. Most methods below read it without a null check, so
		/// they need the form to have been shown with a wrapper first.
		/// </summary>
		internal DesktopMailMergeTemplateWrapper TemplateWrapper { get; private set; }
		/// <summary>
		/// Points at either OutlookDataSourceInfo or CSVDataSourceInfo. The report binds to its
		/// DataSourceName, and recipient lookups read its DataSource.
		/// </summary>
		public DataSourceInfo ActiveDataSourceInfo { get; private set; }
		/// <summary>
		/// Created on the first switch to CSV mode under the name "CSV", wrapping excelDataSource1.
		/// Later switches to CSV mode reuse it.
		/// </summary>
		private DataSourceInfo CSVDataSourceInfo { get; set; }
		/// <summary>
		/// Name of the column that holds email addresses, chosen at import as the last column whose
		/// name contains "email" in any case. In CSV mode it is the first entry of the used-field
		/// list.
		/// </summary>
		public string CSVEmailFieldName { get; set; }
		/// <summary>
		/// Path of the most recent import. ImportCSV compares the new path with it to decide
		/// whether to drop the earlier table, view and errors.
		/// </summary>
		public string CSVFileName { get; private set; }
		/// <summary>
		/// Set only by the CSV parsing path. When it is non-null, validation and GETRECIPIENTS take
		/// the CSV-table branch even if ExcelDataView is also set.
		/// </summary>
		private DataTable ExcelDataTable { get; set; }

		/// <summary>
		/// Live list of excelDataSource1 for non-CSV spreadsheets. Because it is the same object, a
		/// later Fill on the data source changes what this view returns.
		/// </summary>
		private DataView ExcelDataView { get; set; }
		/// <summary>
		/// Selects the CSV or Outlook branch in validation, recipient lookup and report cell
		/// lookup. Only the constructor, Initialize and SERVICE_SetMailMergeMode change it.
		/// </summary>
		public MailMergeSender.MailMergeModes MailMergeMode { get; private set; }
		private DataSourceInfo OutlookDataSourceInfo { get; set; }
		private bool Sent { get; set; }
		/// <summary>
		/// Replaced with a new list on every VALIDATE_GetValidationErrors call. REPORT_Generate
		/// reads it to decide which report cells to mark.
		/// </summary>
		public List<ValidationError> ValidationErrors { get; private set; }

		/// <summary>
		/// Copied from the wrapper's dashboard region after initialization. It is null when either
		/// the wrapper or that region is missing.
		/// </summary>
		public DashboardHelper DashboardHelper { get; private set; }
		private static readonly Logger Log = Logger.GetLogger("DesktopMailMergeValidationRegion");

		/// <summary>
		/// Handler attached just before the report template is loaded. It builds the report once
		/// the document is in place and then detaches, so it runs once for each template load.
		/// </summary>
		private void REPORT_TemplateLoaded(object sender, EventArgs e)
		{
			REPORT_Generate();
			ValidationReportControl.DocumentLoaded -= REPORT_TemplateLoaded;
		}

		/// <summary>
		/// Wired to ADXBeforeFormShow in InitializeComponent. It finds the wrapper for this
		/// inspector and decides visibility: the message must have a current item and the wrapper
		/// must allow the region. Without a wrapper the region stays hidden.
		/// </summary>
		private void BEFOREFORMSHOW()
		{
			using (Log.DebugCall())
			{
				TemplateWrapper = AddinModule.GetInspectorWrapper(InspectorObj as Inspector) as DesktopMailMergeTemplateWrapper;
				if (TemplateWrapper != null)
				{
					// Subscribes before registering with the wrapper, so Initialize runs when the
					// wrapper later raises its initialized event.
					TemplateWrapper.TemplateWrapperInitialized += TemplateWrapper_TemplateWrapperInitialized;
					Visible = BEFOREFORMSHOW_DetermineVisibility();

					if (Visible)
					{
						Visible = TemplateWrapper.letValidationRegionShow;
					}

					// The region registers even when hidden, so the wrapper can show it later
					// through ShowHideValidationRegion.
					TemplateWrapper.SetValidationRegion(this);
				}
				else
				{
					Visible = false;
				}
				Log.DebugFormat("this.Visible={0}", Visible);
			}
		}
		/// <summary>
		/// Runs after the form is shown and tells the wrapper the region is ready.
		/// SetValidationRegion has already been called in BEFOREFORMSHOW, so the wrapper gets both
		/// calls in that order.
		/// </summary>
		private void AFTERFORMSHOW()
		{
			if (TemplateWrapper != null)
			{
				TemplateWrapper.ValidationRegionReady();
			}
		}

		private void TemplateWrapper_TemplateWrapperInitialized(object sender, EventArgs e)
		{
			Initialize();
			// This region has no browser of its own; it shares the inspector sidebar's helper.
			DashboardHelper = TemplateWrapper?.DashboardRegionForm?.DashboardHelper;
		}

		/// <summary>
		/// Returns true when the inspector has a current item, and false when there is no inspector
		/// or no item. COM references obtained here are released with Marshal.ReleaseComObject
		/// before returning, so Outlook does not keep them alive.
		/// </summary>
		private bool BEFOREFORMSHOW_DetermineVisibility()
		{
			bool result = false;
			Inspector inspector = InspectorObj as Inspector;
			if (inspector != null)
			{

				object item = inspector.CurrentItem;

				if (item != null)
				{
					Microsoft.Office.Interop.Outlook.UserProperties userPropties = (item as MailItem).UserProperties;

					UserProperty dmmResultItem = userPropties["CM-DMMResultItem"];

					result = true;

					if (dmmResultItem != null)
					{
						Marshal.ReleaseComObject(dmmResultItem);
					}
					dmmResultItem = null;

					if (userPropties != null)
					{
						Marshal.ReleaseComObject(userPropties);
					}
					userPropties = null;

					if (item != null)
					{
						Marshal.ReleaseComObject(item);
					}
					item = null;
				}
				else
				{
					Log.Debug("item == null");
				}
			}
			else
			{
				Log.Debug("inspector == null");
			}

			return result;
		}

		/// <summary>
		/// Opens the validation report .dot file from the add-in base directory in the Snap control
		/// and makes the wrapper show the region. Report content is built later in
		/// REPORT_TemplateLoaded. Exceptions are only logged.
		/// </summary>
		private void REPORT_LoadReportTemplate()
		{
			DesktopMailMergeValidationRegion _this = this;

			using (Log.VerboseCall())
			{
				if (_this.SERVICE_GetUniqueFieldNamesUsed().Count == 0)
				{
					return;
				}

				try
				{
					string reportTemplateFileName = Path.Combine(addinModule.BaseDirectory, "PrivoRia Validation Report.dot");

					TemplateWrapper.ShowHideValidationRegion(true);
					Log.DebugFormat("Opening template from {0}", reportTemplateFileName);
					Log.DebugFormat("Opening template from {0}", reportTemplateFileName);
					// The handler is attached before LoadDocumentTemplate so the DocumentLoaded
					// event raised by this load is caught.
					ValidationReportControl.DocumentLoaded += REPORT_TemplateLoaded;
					ValidationReportControl.LoadDocumentTemplate(reportTemplateFileName, DevExpress.XtraRichEdit.DocumentFormat.Doc);
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
			}
		}

		/// <summary>
		/// Builds the report in the loaded template. It binds the active data source, reads the
		/// template bookmarks and gets the recipients, then inserts a Snap list with a header and a
		/// row template for the used fields. After that it marks the error cells in the rendered
		/// table and fills in the recipient count and the subject.
		/// </summary>
		private void REPORT_Generate()
		{
			using (Log.VerboseCall())
			{
				SnapDocument reportDoc = ValidationReportControl.Document;
				Bookmark bmTable = null, bmNumRecips = null, bmCampaignName = null;

				SnapList list = null;
				List<MailMergeRecipient> recipients = null;
				try
				{
					// If binding, the bookmark lookup or GETRECIPIENTS throws, the report gets
					// only an error line at its start and generation stops.
					REPORT_Initialize(reportDoc, out bmTable, out bmNumRecips, out bmCampaignName);
					recipients = GETRECIPIENTS();
				}
				catch (Exception e)
				{
					Log.Error(e);

					reportDoc.BeginUpdate();
					reportDoc.InsertSingleLineText(reportDoc.Range.Start, "An error occurred generating the report. Please contact technical support.");
					reportDoc.EndUpdate();

					return;
				}

				try
				{
					// The list goes at the end of the "DataTable" bookmark. If the template lacks
					// that bookmark, bmTable is null, this line throws, and the outer catch only
					// logs it.
					list = reportDoc.CreateSnList(bmTable.Range.End, "List");
					list.BeginUpdate();
					list.DataSourceName = ActiveDataSourceInfo.DataSourceName;
					// One more row than there are recipients; for example, 3 recipients give a row
					// limit of 4.
					list.EditorRowLimit = recipients.Count + 1;

					List<string> usedFieldNames = SERVICE_GetUniqueFieldNamesUsed();

					Log.DebugFormat("DataSource: {0} ({1} used fields)", ActiveDataSourceInfo.DataSourceName,
						usedFieldNames.Count);

					REPORT_AddHeader(list, usedFieldNames);
					REPORT_CustomizeRowTemplate(TemplateWrapper, list, usedFieldNames);

					list.EndUpdate();
					// Updating the list field renders its rows into the document, which has to
					// happen before the last table is read below.
					list.Field.Update();

					// Use the last table, because the data fields are below it
					Table tableTwoFields = reportDoc.Tables.Last();

					// All cell colouring and text edits below are grouped in one update, which
					// closes at EndUpdate after the bookmark text is inserted.
					reportDoc.BeginUpdate();
					try
					{
						REPORT_DoSomething();
						Log.DebugFormat("Processing {0} ValidationErrors ({1} Table Rows)", ValidationErrors.Count, tableTwoFields.Rows.Count);
						// Each error maps to at most one cell. A null cell, meaning the row or
						// column was not found, is logged by REPORT_FillCell and skipped.
						foreach (var error in ValidationErrors)
						{
							TableCell curCell = REPORT_GetCellToFill(recipients, usedFieldNames, tableTwoFields, error);

							REPORT_FillCell(reportDoc, error, curCell);
						}
					}
					catch (Exception e)
					{
						Log.Error(e);
					}
					// Other data
					REPORT_DoSomethingElse(reportDoc, bmNumRecips, bmCampaignName, recipients);

					reportDoc.EndUpdate();
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
			}
		}

		/// <summary>
		/// Inserts the recipient count at the end of the "NumberOfRecipients" bookmark and the
		/// message subject at the end of "CampaignName". Each insertion has its own try block, so
		/// one failing does not stop the other, and a missing bookmark skips its insertion.
		/// </summary>
		private void REPORT_DoSomethingElse(SnapDocument reportDoc, Bookmark bmNumRecips, Bookmark bmCampaignName, List<MailMergeRecipient> recipients)
		{
			try
			{
				if (bmNumRecips != null && recipients != null)
				{
					reportDoc.InsertSingleLineText(bmNumRecips.Range.End, recipients.Count.ToString());
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}


			try
			{
				if (bmCampaignName != null && TemplateWrapper != null)
				{
					string campaignName = TemplateWrapper.Item.Subject;		// email subject
					reportDoc.InsertSingleLineText(bmCampaignName.Range.End, campaignName);
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		/// <summary>
		/// Marks one report cell red. NoValue errors also get a "[Missing]" placeholder at the
		/// start of the cell.
		/// </summary>
		private void REPORT_FillCell(SnapDocument reportDoc, ValidationError error, TableCell curCell)
		{
			if (curCell != null)
			{
				try
				{
					curCell.BackgroundColor = Color.Red;

					if (error.ErrorType == ValidationError.ValidationErrorTypes.NoValue)
					{
						reportDoc.InsertText(curCell.ContentRange.Start, "[Missing]");
					}

					// Formatting is applied after the placeholder is inserted, so the bold white
					// text covers the placeholder as well as any existing cell text.
					CharacterProperties curCellCharProps = reportDoc.BeginUpdateCharacters(curCell.ContentRange);
					curCellCharProps.Bold = true;
					curCellCharProps.ForeColor = Color.White;
					reportDoc.EndUpdateCharacters(curCellCharProps);
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
			}
			else
			{
				Log.ErrorFormat("No cell at index {0}");
			}
		}

		/// <summary>
		/// Finds the report cell for an error. The row depends on the mode: CSV errors use their
		/// 1-based RowNumber directly, and Outlook errors use the recipient's list position plus
		/// one; for example, the second recipient (index 1) maps to table row 2. An invalid email
		/// uses column 0, which the header labels "Recipient". A missing value uses the field's
		/// position in usedFieldNames.
		/// </summary>
		private TableCell REPORT_GetCellToFill(List<MailMergeRecipient> recipients, List<string> usedFieldNames, Table table, ValidationError error)
		{
			TableCell cell = null;
			try
			{
				switch (error.ErrorType)
				{
					case ValidationError.ValidationErrorTypes.InvalidEmailAddress:
						Log.DebugFormat("Error {0}: Type: {1}; FieldName: {3}; Recipient: {4}; Description: {2}", error.RowNumber, error.ErrorType, error.Description, error.FieldName, error.Recipient);
						try
						{
							if (MailMergeMode == MailMergeSender.MailMergeModes.CSV)
							{
								cell = table.Rows[error.RowNumber].Cells[0];
							}
							else
							{
								// IndexOf returns -1 when the recipient is not in the list, which
								// gives row 0. Any out-of-range index throws here, is logged, and
								// the method returns null.
								cell = table.Rows[recipients.IndexOf(error.Recipient) + 1].Cells[0];
							}
						}
						catch (Exception e)
						{
							Log.Error(e);
						}
						break;
					case ValidationError.ValidationErrorTypes.NoValue:
						Log.DebugFormat("Error {0}: Type: {1}; FieldName: {3}; Description: {2}", error.RowNumber, error.ErrorType, error.Description, error.FieldName);
						// The header, the row template and this lookup all get their column order
						// from SERVICE_GetUniqueFieldNamesUsed. A field that is not in the list
						// gives -1, Cells[-1] throws, and the method returns null.
						int curCellIndex = usedFieldNames.IndexOf(error.FieldName);
						try
						{
							if (MailMergeMode == MailMergeSender.MailMergeModes.CSV)
							{
								cell = table.Rows[error.RowNumber].Cells[curCellIndex];
							}
							else
							{
								cell = table.Rows[recipients.IndexOf(error.Recipient) + 1].Cells[curCellIndex];
							}
						}
						catch (Exception e)
						{
							Log.ErrorFormat("Error on field '{0}' at index {1}: {2}:", error.FieldName, curCellIndex, e);
						}
						break;
					default:
						break;
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
			return cell;
		}

		/// <summary>
		/// Replaces each "{{Field}}" placeholder in source with the value from the recipient's row
		/// in the spreadsheet view. It needs CSV mode, a recipient, an email column name,
		/// ExcelDataView and non-empty text; otherwise source comes back unchanged.
		/// </summary>
		internal string ResolveCsvFieldsForRecipient(string source, MailMergeRecipient recipient)
		{
			using (Log.DebugCall())
			{
				if (recipient == null)
				{
					Log.Warn("recipient == null");
					return source;
				}
				if (CSVEmailFieldName == null)
				{
					Log.Warn("UNEXPECTED: CSVEmailFieldName == null");
					return source;
				}
				if (ExcelDataView == null)
				{
					Log.Warn("UNEXPECTED: ExcelDataView == null");
					return source;
				}
				if (string.IsNullOrEmpty(source))
				{
					Log.Warn("string.IsNullOrEmpty(source)");
					return source;
				}
				if (MailMergeMode != MailMergeSender.MailMergeModes.CSV)
				{
					Log.Warn("UNEXPECTED: this.MailMergeMode != MailMergeSender.MailMergeModes.CSV");
					return source;
				}

				string result = source.Clone().ToString();

				try
				{
					List<string> usedFieldNames = SERVICE_GetUniqueFieldNamesUsed();
					if (usedFieldNames == null)
					{
						Log.Warn("UNEXPECTED: usedFieldNames == null");
						return source;
					}

					ViewColumn csvEmailFieldColumn = null;
					// The email column is found by a case-insensitive name comparison. If no
					// column matches, the loop below is skipped and the text is returned
					// unchanged.
					foreach (ViewColumn col in ExcelDataView.Columns)
					{
						if (col.Name.ToLower() == CSVEmailFieldName.ToLower())
						{
							csvEmailFieldColumn = col;
							break;
						}
					}

					if (csvEmailFieldColumn != null)
					{
						// Scans rows for the first one whose email cell text equals
						// recipient.EmailAddress exactly. This comparison is case-sensitive, and
						// rows with a null email cell are skipped.
						for (int rowindex = 0; rowindex < ExcelDataView.Count; rowindex++)
						{
							ViewRow row = ExcelDataView[rowindex] as ViewRow;
							object csvEmailFieldValue = csvEmailFieldColumn.GetValue(row);

							if (csvEmailFieldValue == null)
							{
								Log.Warn("UNEXPECTED: CSVEmailFieldColumn.GetValue(row) is null");
								continue;
							}

							//Find the Row of recipient
							if (csvEmailFieldValue.ToString() == recipient.EmailAddress)
							{
								try
								{
									//Replace each Used Field with its data from the Recipient's corresponding row
									foreach (string usedField in usedFieldNames)
									{
										if (usedField == null)
										{
											Log.Warn("UNEXPECTED: usedField == null");
											continue;
										}

										string value = null;
										// For each used field, the value comes from the first
										// column whose name matches case-insensitively. A null
										// cell becomes "" and a missing column leaves the value
										// null.
										foreach (ViewColumn col in ExcelDataView.Columns)
										{
											if (col.Name == null)
											{
												Log.Warn("UNEXPECTED: col.Name is null");
												continue;
											}

											if (col.Name.ToLower() == usedField.ToLower())
											{
												object colValue = col.GetValue(row);
												value = (colValue == null) ? "" : colValue.ToString();

												break;
											}
										}

										// A blank or missing value falls back to the template
										// field's non-empty default; for example, an empty
										// FirstName cell with default "Friend" produces "Friend".
										// With no default the placeholder is replaced by "".
										if (string.IsNullOrWhiteSpace(value))
										{
											string fieldValue = null;
											if (DoesFieldHaveDefaultValue(usedField, out fieldValue))
											{
												value = fieldValue.ToString();
											}
											else
											{
												value = "";
											}
										}
										// String.Replace is case-sensitive, so only placeholders
										// spelled exactly like the used field name are replaced;
										// "{{firstname}}" is not replaced for the field FirstName.
										result = result.Replace("{{" + usedField + "}}", value);
									}

									// Only the first matching row is used. If that row throws, the
									// catch below logs it and the scan moves on to later rows.
									break; //No more rows need to be processed
								}
								catch (Exception e)
								{
									Log.ErrorFormat("Exception while handling item #{0}: {1}", rowindex, e);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}

				return result;
			}
		}

		private void REPORT_DoSomething()
		{
			try
			{
				if (MailMergeMode == MailMergeSender.MailMergeModes.CSV)
				{
					ValidationErrors
					.GroupBy(e => e.RowNumber)
					.Select(ve => ve.First())
					.ToList();
				}
				else
				{
					ValidationErrors
					.GroupBy(e => e.Recipient)
					.Select(ve => ve.First())
					.ToList();
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}

		/// <summary>
		/// Builds the list's row template as a one-row table with a Snap text field for each used
		/// field, in the same order as the header. Column 0 is bold dark orange. Each other column
		/// is pale green, and its field's data name is checked against the subject's and then the
		/// body's template field mappings.
		/// </summary>
		private void REPORT_CustomizeRowTemplate(DesktopMailMergeTemplateWrapper templateWrapper, SnapList list, List<string> usedFieldNames)
		{
			SnapDocument rowTemplate = list.RowTemplate;
			// The table has one cell for each used field, so curCellIndex stays within range as
			// long as it advances once per field.
			TableCellCollection curTableCells = rowTemplate.Tables.Create(rowTemplate.Range.End, 1, usedFieldNames.Count).FirstRow.Cells;
			int curCellIndex = 0;

			rowTemplate.BeginUpdate();

			// Snap field insertion
			//
			// Key: CSV data column name
			// Value: Snap data field name
			var snapDataFieldNames = new Dictionary<string, string>();

			foreach (string usedField in usedFieldNames)
			{
				try
				{
					CMSFTemplateFields templateFieldList = templateWrapper.SFTemplateFieldsInSubject;

					// Inserting Snap fields
					SnapText snapTextField = rowTemplate.CreateSnText(curTableCells[curCellIndex].ContentRange.End, usedField);
					// The used field names come from a HashSet, so this Add never meets a
					// duplicate key.
					snapDataFieldNames.Add(usedField, snapTextField.DataFieldName);	// Store for later

					if (curCellIndex != 0)
					{
						curTableCells[curCellIndex].BackgroundColor = Color.PaleGreen;

						bool isSearchingBody = false;
						// Runs twice: first over the subject's template fields, then over the
						// body's. The inner loop stops at the first matching mapping in each pass.
						while (true)
						{
							foreach (CMSFTemplateField templateField in (List<CMSFTemplateField>)templateFieldList)
							{
								string mappedName = templateField.MappedCSVFieldName;
								if (mappedName == null)
								{
									continue;
								}
								snapDataFieldNames.TryGetValue(mappedName, out string snapDataFieldName);
								// A mapping matches when its CSV name equals the new field's data
								// name, or when that name already has a Snap field recorded. The
								// current field is already recorded, so a mapping to it always
								// matches.
								if (mappedName == snapTextField.DataFieldName || !string.IsNullOrEmpty(snapDataFieldName))
								{
									snapTextField.BeginUpdate();
									// Renames only when the mapped name has a recorded Snap field
									// and the data name differs from the used field, so the row
									// reads the same column name as the header.
									if (!string.IsNullOrEmpty(snapDataFieldName) && snapTextField.DataFieldName != usedField)
									{
										Log.DebugFormat("Invalid field detected; renaming from {0} to {1}", snapTextField.DataFieldName, usedField);
										snapTextField.DataFieldName = usedField;
									}
									snapTextField.EndUpdate();
									break;
								}
							}
							if (isSearchingBody)
							{
								break;
							}

							templateFieldList = templateWrapper.SFTemplateFieldsInBody;
							isSearchingBody = true;
						}
					}
					else
					{
						CharacterProperties curTableCellCharProps = null;
						curTableCellCharProps = rowTemplate.BeginUpdateCharacters(curTableCells[curCellIndex].ContentRange);
						curTableCellCharProps.Bold = true;
						curTableCellCharProps.ForeColor = Color.DarkOrange;
						rowTemplate.EndUpdateCharacters(curTableCellCharProps);
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
				finally
				{
					// Incremented here so that an exception doesn't skip it
					curCellIndex++;
				}
			}
			rowTemplate.EndUpdate();
		}

		/// <summary>
		/// Adds a one-row header table over the list. Its first cell reads "Recipient" and the
		/// others show the used field names, matching the row template's columns.
		/// </summary>
		private void REPORT_AddHeader(SnapList list, List<string> usedFieldNames)
		{
			//Header
			SnapDocument listHeader = list.ListHeader;
			TableCellCollection curTableCells = listHeader.Tables.Create(listHeader.Range.End, 1, usedFieldNames.Count).FirstRow.Cells;
			int curCellIndex = 0;
			foreach (string usedField in usedFieldNames)
			{
				try
				{
					// The first header cell reads "Recipient" because column 0 always holds the
					// email field's values.
					listHeader.InsertText(curTableCells[curCellIndex].ContentRange.End, curCellIndex == 0 ? "Recipient" : usedField);
					curTableCells[curCellIndex].BackgroundColor = Color.LightGray;
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
				finally
				{
					curCellIndex++;
				}
			}
		}

		/// <summary>
		/// Rebinds the Snap control to the active source only, and sets the visual DataSourceName
		/// to the mode's name, "CSV" or "Outlook", which matches the source names used elsewhere.
		/// It then reads the three bookmarks the template provides.
		/// </summary>
		private void REPORT_Initialize(SnapDocument reportDoc, out Bookmark bmTable, out Bookmark bmNumRecips, out Bookmark bmCampaignName)
		{
			ValidationReportControl.DataSources.Clear();
			ValidationReportControl.DataSources.Add(ActiveDataSourceInfo);
			ValidationReportControl.Document.BeginUpdateDataSource();
			ValidationReportControl.DataSource = ActiveDataSourceInfo;
			ValidationReportControl.Options.SnapMailMergeVisualOptions.DataSourceName = MailMergeMode.ToString();
			ValidationReportControl.Document.EndUpdateDataSource();

			bmTable = reportDoc.Bookmarks["DataTable"];
			bmNumRecips = reportDoc.Bookmarks["NumberOfRecipients"];
			bmCampaignName = reportDoc.Bookmarks["CampaignName"];

		}

		/// <summary>
		/// Collects the data columns the message uses. It starts with the email column
		/// (CSVEmailFieldName in CSV mode, "EmailAddress" in Outlook mode) and adds every non-null
		/// mapped CSV name from the subject and body fields. Comparisons are case-sensitive, so
		/// "City" and "city" are kept as two entries.
		/// </summary>
		private List<string> SERVICE_GetUniqueFieldNamesUsed()
		{

			HashSet<string> fieldsUsed = new HashSet<string>();
			if (MailMergeMode == MailMergeSender.MailMergeModes.CSV)
			{
				Log.VerboseFormat("Used field: {0}", CSVEmailFieldName);
				if (!fieldsUsed.Contains(CSVEmailFieldName))
				{
					fieldsUsed.Add(CSVEmailFieldName);
				}
			}
			else
			{
				Log.VerboseFormat("Used field: {0}", "EmailAddress");
				if (!fieldsUsed.Contains("EmailAddress"))
				{
					fieldsUsed.Add("EmailAddress");
				}
			}

			// In the email subject
			foreach (CMSFTemplateField field in TemplateWrapper.SFTemplateFieldsInSubject)
			{
				// A field used in both the subject and the body appears once, because the set
				// ignores repeated names.
				if (field.MappedCSVFieldName != null && !fieldsUsed.Contains(field.MappedCSVFieldName))
				{
					fieldsUsed.Add(field.MappedCSVFieldName);
				}
			}
			// In the email body
			foreach (CMSFTemplateField field in TemplateWrapper.SFTemplateFieldsInBody)
			{
				if (field.MappedCSVFieldName != null && !fieldsUsed.Contains(field.MappedCSVFieldName))
				{
					fieldsUsed.Add(field.MappedCSVFieldName);
				}
			}
			// The header, the row template, the cell lookup and the validators each call this
			// separately and rely on getting the same list for the same template state.
			return new List<string>(fieldsUsed);
		}

		/// <summary>
		/// Switches the report and the validators between CSV and Outlook data. Outlook mode needs
		/// a recipient collection and logs an error and returns without one. MailMergeMode and the
		/// visual DataSourceName are set last, so if an earlier step throws, the mode stays
		/// unchanged.
		/// </summary>
		internal void SERVICE_SetMailMergeMode(MailMergeSender.MailMergeModes mode, MailMergeRecipients mailMergeRecipients)
		{
			using (Log.VerboseCall())
			{
				if (mode == MailMergeSender.MailMergeModes.Outlook && mailMergeRecipients == null)
				{
					Log.Error("mailMergeRecipients can't be null if mode is MailMergeModes.Outlook");
					return;
				}

				try
				{
					// Clears the document's sources before the new source is attached, so only one
					// data source is registered at a time.
					ValidationReportControl.Document.DataSources.Clear();

					Log.DebugFormat("mode={0}", mode);
					if (mode == MailMergeSender.MailMergeModes.CSV)
					{
						// The CSV source is registered once and reused. Its data comes from
						// excelDataSource1, which ImportCSV refills.
						if (CSVDataSourceInfo == null)
						{
							CSVDataSourceInfo = ValidationReportControl.Document.DataSources.Add("CSV", excelDataSource1);
						}

						try
						{
							ValidationReportControl.Document.BeginUpdateDataSource();
							ValidationReportControl.DataSource = CSVDataSourceInfo;
							ValidationReportControl.Document.EndUpdateDataSource();
						}
						catch (Exception e)
						{
							Log.Error(e);
						}

						ActiveDataSourceInfo = CSVDataSourceInfo;
						ValidationReportControl.Options.SnapMailMergeVisualOptions.RefreshRecordCount();
					}
					else if (mode == MailMergeSender.MailMergeModes.Outlook)
					{
						// The Outlook source is created on first use. After that only its
						// DataSource is swapped, so the name "Outlook" stays the same.
						if (OutlookDataSourceInfo == null)
						{
							OutlookDataSourceInfo = new DataSourceInfo(MailMergeSender.MailMergeModes.Outlook.ToString(), mailMergeRecipients);
							OutlookDataSourceInfo.DataSource = mailMergeRecipients;
						}
						else
						{
							OutlookDataSourceInfo.DataSource = mailMergeRecipients;
						}
						ActiveDataSourceInfo = OutlookDataSourceInfo;
					}

					MailMergeMode = mode;
					ValidationReportControl.Options.SnapMailMergeVisualOptions.DataSourceName = mode.ToString();
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
			}
		}

		/// <summary>
		/// Looks a field up by its FieldName, case-insensitively, and returns true only when its
		/// default is non-empty. The first match decides: a body field with an empty default
		/// returns false without checking the subject. Validators skip the missing-value error when
		/// this returns true.
		/// </summary>
		private bool DoesFieldHaveDefaultValue(string fieldName, out string defaultValue)
		{
			string lookingFor = fieldName.ToLower();
			foreach (CMSFTemplateField field in TemplateWrapper.SFTemplateFieldsInBody)
			{
				if (field.FieldName.ToLower() == lookingFor)
				{
					defaultValue = field.DefaultValue;
					// Body fields are checked before subject fields, and field names are compared
					// case-insensitively.
					return !string.IsNullOrEmpty(defaultValue);
				}
			}

			foreach (CMSFTemplateField field in TemplateWrapper.SFTemplateFieldsInSubject)
			{
				if (field.FieldName.ToLower() == lookingFor)
				{
					defaultValue = field.DefaultValue;
					return !string.IsNullOrEmpty(defaultValue);
				}
			}

			defaultValue = null;
			return false;
		}

		/// <summary>
		/// Starts an Outlook Send/Receive without showing its progress dialog. Failures are only
		/// logged.
		/// </summary>
		private void SERVICE_sendTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				addinModule.OutlookApp.Session.SendAndReceive(false);
				Log.Debug("Send/Receive triggered");
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		/// <summary>
		/// Makes sure the email address is valid
		/// Return true if it is otherwise false
		/// </summary>
		/// <param name="email">The email address we want to validate</param>
		/// <returns></returns>
		private bool IsValidEmail(string email)
		{
			// Returns false for null or empty input. Otherwise the result is whether the
			// lowercased address matches the pattern.
			bool bIsValid = false;
			string RegexPattern = "";
			RegexPattern = "[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?";

			if (string.IsNullOrEmpty(email))
			{
				return false;
			}

			try
			{
				Regex myRegex = new Regex(RegexPattern);
				if (myRegex.IsMatch(email.ToLower()))
				{
					bIsValid = true;
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}

			return bIsValid;
		}

		/// <summary>
		/// Gets a list of Email Valdiation Errors that can be used to populate the
		/// the report.
		/// </summary>
		/// <returns>List of ValidationError</returns>
		private List<ValidationError> VALIDATE_GetValidationErrors(bool showReport)
		{
			using (Log.VerboseCall())
			{
				// A fresh list on each call, so errors from an earlier import or recipient set are
				// dropped. In CSV mode the parsed table takes priority over the spreadsheet view.
				// If neither exists, the empty list is returned and no report is loaded.
				ValidationErrors = new List<ValidationError>();
				// Check  Data Per Row
				if (MailMergeMode == MailMergeSender.MailMergeModes.CSV)
				{
					if (ExcelDataTable != null)
					{
						ValidationErrors.AddRange(VALIDATE_CSVEmailColumn());
						ValidationErrors.AddRange(VALIDATE_CSVData());
					}
					else if (ExcelDataView != null)
					{
						ValidationErrors.AddRange(VALIDATE_XLSEmailColumn());
						ValidationErrors.AddRange(VALIDATE_XLSData());
					}
					else
					{
						Log.Error("Unexpected - null Excel DataView");
						return ValidationErrors;
					}
				}
				else
				{
					ValidationErrors.AddRange(VALIDATE_OutlookData());
				}
				// Only when asked does validation also load the report template, which later reads
				// ValidationErrors in REPORT_Generate.
				if (showReport)
				{
					REPORT_LoadReportTemplate();
				}

				return ValidationErrors;
			}

		}

		/// <summary>
		/// Reports a NoValue error for every blank used-field cell without a default, numbering
		/// rows from 1. It then adds a duplicate-address error for every recipient whose address
		/// appears more than once.
		/// </summary>
		private List<ValidationError> VALIDATE_CSVData()
		{
			using (Log.VerboseCall())
			{
				List<ValidationError> errors = new List<ValidationError>();
				int rowCount = 1;

				try
				{
					// Returns null when there is no parsed table or it has no rows.
					if (ExcelDataTable?.Rows == null)
					{
						return null;
					}

					List<string> usedFieldNames = SERVICE_GetUniqueFieldNamesUsed();
					foreach (DataRow row in ExcelDataTable.Rows)
					{
						try
						{
							foreach (string field in usedFieldNames)
							{
								object value = null;
								bool required = false;
								//If the used field exists in the row - get the value.
								value = row[field];
								// row[field] throws when the table has no column of that name. The
								// catch then skips the rest of that row's fields and moves to the
								// next row. Column names lost their spaces at import, so mapped
								// names must match the names without spaces.
								required = DoesFieldHaveDefaultValue(field, out string defaultValue);

								// DBNull converts to "", so empty CSV cells count as missing; for
								// example, row 2 with an empty City and no default gives the error
								// "No data for field 'City'" at row 2.
								if (value == null || string.IsNullOrEmpty(value.ToString()))
								{
									if (!required)
									{
										ValidationError error = new ValidationError(field, rowCount, string.Format("No data for field '{0}'", field), ValidationError.ValidationErrorTypes.NoValue);
										errors.Add(error);
									}
								}
							}

						}
						catch (Exception e)
						{
							Log.Error(e);
						}
						rowCount++;
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}

				//Check for duplicates
				try
				{
					// Any failure while fetching recipients is logged, and the duplicate pass then
					// adds nothing.
					List<MailMergeRecipient> emailAddresses = GETRECIPIENTS();
					int recipientCount = 1;

					foreach (MailMergeRecipient recip in emailAddresses)
					{
						try
						{
							// Each copy of a repeated address gets its own error. For example,
							// three recipients where the first and third share an address give two
							// errors, numbered 1 and 3. The comparison is exact and
							// case-sensitive.
							if (emailAddresses.Where(allrecipients => allrecipients.EmailAddress == recip.EmailAddress).Count() > 1)
							{
								ValidationError error = new ValidationError(CSVEmailFieldName, recipientCount, "Duplicate email", ValidationError.ValidationErrorTypes.InvalidEmailAddress);
								errors.Add(error);
							}
						}
						catch (Exception e)
						{
							Log.Error(e);
						}
						recipientCount++;
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}

				return errors;
			}
		}

		/// <summary>
		/// Adds email validation errors for any rows in the dataset (csv)
		/// where the email is invalid. Where the value is empty no error is added.
		/// </summary>
		private List<ValidationError> VALIDATE_CSVEmailColumn()
		{
			// The row number counts every table row from 1, so error numbers line up with the
			// report rows in REPORT_GetCellToFill.
			using (Log.VerboseCall())
			{
				List<ValidationError> errors = new List<ValidationError>();
				int rowCount = 1;
				int validrows = 0;
				string validemails = "";

				try
				{
					Log.DebugFormat("Processing {0} rows", ExcelDataTable.Rows.Count);
					foreach (var row in ExcelDataTable.Rows)
					{
						// The email column must exist in the table. If the lookup throws, the
						// outer catch ends the whole scan and only the errors found so far are
						// returned.
						string email = ((DataRow)row)[CSVEmailFieldName].ToString();
						string RegexPattern = "/^(([^<>()\\[\\]\\\\.,;:\\s@\"]+(\\.[^<>()\\[\\]\\\\.,;:\\s@\"]+)*)|(\".+\"))@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\])|(([a-zA-Z\\-0-9]+\\.)+[a-zA-Z]{2,}))$/";
						// Use less-restrictive Regex pattern
						RegexPattern = "[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?";

						// Empty cells are skipped with no error, but rowCount still advances for
						// every row.
						if (!string.IsNullOrEmpty(email))
						{
							try
							{
								Regex validateEmailRegex = new Regex(RegexPattern);
								if (!validateEmailRegex.IsMatch(email.ToLower()) || !email.Contains("@") || email.Trim().Contains(" "))
								{
									ValidationError error = new ValidationError(CSVEmailFieldName, rowCount, string.Format("Invalid Email: {0}", email), ValidationError.ValidationErrorTypes.InvalidEmailAddress);
									errors.Add(error);
								}
								else
								{
									if (validemails == "")
									{
										validemails = email;
									}
									else
									{
										validemails = validemails + "; " + email;
									}
									validrows++;
								}
							}
							catch (Exception e)
							{
								Log.Error(e);
							}
						}
						rowCount++;

					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}

				return errors;
			}
		}

		/// <summary>
		/// This method does a final validation across the email address (To:) and the email subject 
		/// in the Outlook window.
		/// </summary>
		/// <returns>true if showReport is false, or if showReport is true and no shapes are present</returns>
		internal bool PREVIEW_ValidateTemplateEmail(bool showReport)
		{
			// Runs the send-time checks in order and stops at the first failure, each failure
			// showing a message box. The order is subject, active source, mode-specific
			// recipients, unresolved report shapes (only with showReport), validation, then login.
			// Validation errors do not change the result: they only feed the report.
			bool bResult = false;

			if (!PREVIEW_IsSubjectValid())
			{
				return false;
			}

			// Without an active source neither mode's recipient checks can run, so this is treated
			// as an unexpected error.
			if (ActiveDataSourceInfo == null)
			{
				Log.Error("ActiveDataSource is null");
				MessageBox.Show(
					new WindowHandle(Handle),
					"An unexpected error occurred. Please contact technical support.",
					"Error - No Data",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error
				);

				return false;
			}
			var test = TemplateWrapper.Item.Body;
			var title = TemplateWrapper.Item.Subject;
			switch (MailMergeMode)
			{
				case MailMergeSender.MailMergeModes.CSV:
					if (ActiveDataSourceInfo.DataSource == null)
					{
						MessageBox.Show(
							new WindowHandle(Handle),
							@"We need to know who to send this to. Make sure you upload a CSV file with valid records.",
							@"Invalid Recipients",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning
						);
						return false;
					}

					List<MailMergeRecipient> recips = GETRECIPIENTS();
					if (!(recips != null && (recips.Count > 0)))
					{
						MessageBox.Show(
							new WindowHandle(Handle),
							@"We need to know who to send this to. Make sure you upload a CSV file with valid records.",
							@"Invalid Recipients",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning
						);
						return false;
					}

					// Check for duplicates
					foreach (MailMergeRecipient recip in recips)
					{
						try
						{
							if (recips.Where(allrecipients => allrecipients.EmailAddress == recip.EmailAddress).Count() > 1)
							{
								MessageBox.Show(
									new WindowHandle(Handle),
									@"Your import file has one or more duplicate email addresses.  Please review the Validation Report.",
									@"Invalid Recipients",
									MessageBoxButtons.OK,
									MessageBoxIcon.Warning
								);
								VALIDATE_GetValidationErrors(true);
								return false;
							}
						}
						catch (Exception e)
						{
							Log.Error(e);
						}
					}

					break;
				case MailMergeSender.MailMergeModes.Outlook:
					bool isOutlookDataSourceInvalid = false;
					// Outlook mode needs a To value and at least one recipient in the active
					// source. If the source is not an ObservableCollection of recipients, the cast
					// gives null and the check fails.
					if (TemplateWrapper.Item.To == null)
					{
						isOutlookDataSourceInvalid = true;
					}
					else
					{
						if ((ActiveDataSourceInfo.DataSource) == null)
						{
							Log.Warn("Unexpected - null OutlookDataSource.DataSource");
							isOutlookDataSourceInvalid = true;
						}
						else
						{
							ObservableCollection<MailMergeRecipient> recipients = null;
							try
							{
								recipients = ActiveDataSourceInfo.DataSource as ObservableCollection<MailMergeRecipient>;
							}
							catch (Exception e)
							{
								Log.Error(e);
							}
							bResult = recipients != null && recipients.Count > 0;
						}
					}

					if (isOutlookDataSourceInvalid || !bResult)
					{
						MessageBox.Show(
							new WindowHandle(Handle),
							@"We need to know who to send this to. Make sure you enter at least one name.",
							@"Invalid Email",
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning
						);
						return false;
					}
					break;
				default:
					break;
			}

			if (showReport)
			{
				// Shapes?.Count is null when Shapes is null, so the comparison is false and the
				// check passes.
				if (ValidationReportControl.Document.Shapes?.Count > 0)
				{
					MessageBox.Show(
						new WindowHandle(Handle),
						@"The message body contains one or more embedded images for which the local image files cannot be located. Please remove them and try again - look for white squares with a red 'x' in the upper corner.",
						@"Invalid Content",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning
					);

					Log.WarnFormat("{0} invalid shapes", ValidationReportControl.Document.Shapes.Count);
					foreach (Shape shape in ValidationReportControl.Document.Shapes)
					{
						Log.WarnFormat("{0}", shape.PictureUri);
					}
					return false;
				}
			}

			// Validation runs before the login check, so a logged-out user can still get the
			// report even though the method returns false.
			VALIDATE_GetValidationErrors(showReport);

			// Need to be logged in
			if (addinModule.AccountStatus == CMAccountStatus.LoggedOut)
			{
				MessageBox.Show(
					new WindowHandle(Handle),
					@"Please log into PrivoRia and try again.",
					@"Not Logged In",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning
				);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Rejects an empty subject, a subject longer than 255 characters (256 is rejected, 255 is
		/// accepted), and any subject containing a UTF-16 surrogate. A character above U+FFFF, such
		/// as U+1F600, is stored as two surrogates and is rejected, while symbols inside the basic
		/// plane pass.
		/// </summary>
		private bool PREVIEW_IsSubjectValid()
		{
			bool result = true;
			if (string.IsNullOrEmpty(TemplateWrapper.Item.Subject))
			{
				MessageBox.Show(
					new WindowHandle(Handle),
					@"Please enter a email subject.",
					@"Invalid Email",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning
				);

				return false;
			}
			if (TemplateWrapper.Item.Subject.Length > 255)
			{
				MessageBox.Show(
					new WindowHandle(Handle),
					@"Please enter an email subject less than 255 characters.",
					@"Invalid Email",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning
				);

				return false;
			}
			string text = TemplateWrapper.Item.Subject;
			bool emoji = false;
			try
			{
				for (int i = 0; i < text.Length; i++)
				{
					if (char.IsSurrogate(text[i]))
					{
						emoji = true;
						break;
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}

			if (emoji)
			{
				MessageBox.Show(
					new WindowHandle(Handle),
					@"Please enter an email subject without emojis or unusual characters.",
					@"Invalid Email",
					MessageBoxButtons.OK,
					MessageBoxIcon.Warning
				);

				return false;
			}
			return result;
		}

		private List<ValidationError> VALIDATE_OutlookData()
		{
			using (Log.VerboseCall())
			{
				// Errors here carry the recipient object instead of a row number, and
				// REPORT_GetCellToFill maps it back to a table row through IndexOf.
				List<ValidationError> errors = new List<ValidationError>();
				try
				{
					// Reads the Outlook source directly rather than the active one. If it is not a
					// MailMergeRecipients collection, no errors are returned.
					MailMergeRecipients recipients = OutlookDataSourceInfo.DataSource as MailMergeRecipients;
					if (recipients == null)
					{
						Log.Error("Unexpected - null MailMergeRecipients");
						return errors;
					}

					List<string> usedFieldNames = SERVICE_GetUniqueFieldNamesUsed();
					foreach (MailMergeRecipient item in recipients)
					{
						try
						{
							foreach (string field in usedFieldNames)
							{
								// The recipient's indexer returns the field's text. If that
								// throws, the rest of that recipient's fields are skipped and the
								// loop moves to the next recipient.
								var value = item[field];
								var required = DoesFieldHaveDefaultValue(field, out string defaultValue);
								if (string.IsNullOrEmpty(value) && !required)
								{
									ValidationError error = new ValidationError(field, item, string.Format("No data for field '{0}'", field), ValidationError.ValidationErrorTypes.NoValue);
									errors.Add(error);
								}
							}
						}
						catch (Exception e)
						{
							Log.Error(e);
						}
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}

				return errors;
			}
		}

		private List<ValidationError> VALIDATE_XLSData()
		{
			using (Log.VerboseCall())
			{
				// Same checks as VALIDATE_CSVData, but the rows come from the spreadsheet view. A
				// used field with no matching column is treated as blank and reported unless it
				// has a default.
				List<ValidationError> errors = new List<ValidationError>();
				int rowCount = 1;

				try
				{
					List<string> usedFieldNames = SERVICE_GetUniqueFieldNamesUsed();
					for (int rowindex = 0; rowindex < ExcelDataView.Count; rowindex++)
					{
						ViewRow row = ExcelDataView[rowindex] as ViewRow;
						try
						{
							foreach (string field in usedFieldNames)
							{
								object value = null;
								bool required = false;

								//If the field exists in the row - get the value.
								foreach (ViewColumn col in ExcelDataView.Columns)
								{
									// Column names are matched case-insensitively here, unlike the
									// exact match in VALIDATE_XLSEmailColumn.
									if (col.Name.ToLower() == field.ToLower())
									{
										value = col.GetValue(row);
										break;
									}
								}
								required = DoesFieldHaveDefaultValue(field, out string defaultValue);
								if ((value == null || string.IsNullOrEmpty(value.ToString())))
								{
									if (!required)
									{
										ValidationError error = new ValidationError(field, rowCount, string.Format("No data for field '{0}'", field), ValidationError.ValidationErrorTypes.NoValue);
										errors.Add(error);
									}
								}
							}
						}
						catch (Exception e)
						{
							Log.Error(e);
						}
						rowCount++;
					}

				}
				catch (Exception e)
				{
					Log.Error(e);
				}

				//Check for duplicates
				try
				{
					// The duplicate pass numbers recipients from GETRECIPIENTS, which in this mode
					// keeps only view rows with a non-empty EmailAddress.
					List<MailMergeRecipient> emailAddresses = GETRECIPIENTS();
					int recipientCount = 1;

					foreach (MailMergeRecipient recip in emailAddresses)
					{
						try
						{
							if (emailAddresses.Where(allrecipients => allrecipients.EmailAddress == recip.EmailAddress).Count() > 1)
							{
								ValidationError error = new ValidationError(CSVEmailFieldName, recipientCount, "Duplicate email", ValidationError.ValidationErrorTypes.InvalidEmailAddress);
								errors.Add(error);
							}
						}
						catch (Exception e)
						{
							Log.Error(e);
						}
						recipientCount++;
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}

				return errors;
			}
		}

		/// <summary>
		/// Adds email validation errors for any rows in the dataset (xls)
		/// where the email is invalid. Where the value is null no error is added.
		/// </summary>
		private List<ValidationError> VALIDATE_XLSEmailColumn()
		{
			// Checks the email column of each view row, numbering rows from 1. A null cell is
			// skipped, but an empty string is not null, so it fails the pattern and is reported.
			List<ValidationError> errors = new List<ValidationError>();
			int rowCount = 1;
			int validrows = 0;
			string validemails = "";

			// An empty view is filled once from excelDataSource1 before it is read. Because
			// ExcelDataView is the data source's own list, this Fill changes the view.
			if (ExcelDataView.Count == 0)
			{
				excelDataSource1.Fill();
			}

			Log.DebugFormat("Processing {0} rows", ExcelDataView.Count);
			for (int rowindex = 0; rowindex < ExcelDataView.Count; rowindex++)
			{
				ViewRow row = ExcelDataView[rowindex] as ViewRow;
				try
				{
					foreach (ViewColumn col in ExcelDataView.Columns)
					{
						// The email column is found by exact, case-sensitive name comparison with
						// CSVEmailFieldName.
						if (col.Name == CSVEmailFieldName)
						{
							object value = col.GetValue(row);

							if (value != null)
							{
								string RegexPattern = "/^(([^<>()\\[\\]\\\\.,;:\\s@\"]+(\\.[^<>()\\[\\]\\\\.,;:\\s@\"]+)*)|(\".+\"))@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\])|(([a-zA-Z\\-0-9]+\\.)+[a-zA-Z]{2,}))$/";
								// Use less-restrictive Regex pattern
								RegexPattern = "[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?";
								try
								{
									Regex validateEmailRegex = new Regex(RegexPattern);
									// Same three rejection rules as the CSV path: the pattern must
									// match, the text must contain "@", and no space may remain
									// after trimming.
									if (!validateEmailRegex.IsMatch(value.ToString().ToLower()) || !value.ToString().Contains("@") || value.ToString().Trim().Contains(" "))
									{
										ValidationError error = new ValidationError(CSVEmailFieldName, rowCount, string.Format("Invalid Email: {0}", value.ToString()), ValidationError.ValidationErrorTypes.InvalidEmailAddress);
										errors.Add(error);
									}
									else
									{
										if (validemails == "")
										{
											validemails = value.ToString();
										}
										else
										{
											validemails = validemails + "; " + value.ToString();
										}
										validrows++;
									}
								}
								catch (Exception e)
								{
									Log.Error(e);
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
				rowCount++;
			}

			return errors;
		}

		public List<CloudMailMergeFields> ImportCSV()
		{
			// Lets the user choose a file, loads it into excelDataSource1, clears field
			// placeholders and recipients from the message, switches to CSV mode, validates and
			// returns the file's columns. It returns null on cancel or a load failure, and an
			// empty list when no email column is found.
			using (Log.VerboseCall())
			{
				OpenFileDialog openFileDialog = null;
				try
				{
					openFileDialog = new OpenFileDialog
					{
						DefaultExt = "csv",
						FileName = "",
						Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
						Title = "Import a CSV File"
					};
					if (openFileDialog.ShowDialog(this) == DialogResult.OK)
					{
						excelDataSource1.FileName = openFileDialog.FileName;
						Log.DebugFormat("Imported CSV file: {0}", excelDataSource1.FileName);

						// Encoding, newline type and separator are detected from the file, the
						// first row is used as the header, and empty rows are skipped.
						CsvSourceOptions csvOptions = new CsvSourceOptions();
						csvOptions.DetectEncoding = true;
						csvOptions.DetectNewlineType = true;
						csvOptions.DetectValueSeparator = true;
						csvOptions.SkipEmptyRows = true;
						csvOptions.UseFirstRowAsHeader = true;
						excelDataSource1.SourceOptions = csvOptions;
						// The schema is rebuilt from the chosen file, replacing the design-time
						// fields set in InitializeComponent.
						excelDataSource1.Schema.Clear();
						foreach (FieldInfo field in (excelDataSource1.GetService(typeof(IExcelSchemaProvider)) as IExcelSchemaProvider).GetSchema(excelDataSource1.FileName, null, ExcelDocumentFormat.Csv, excelDataSource1.SourceOptions, System.Threading.CancellationToken.None))
						{
							excelDataSource1.Schema.Add(field);
						}
						excelDataSource1.Fill();
					}
					else
					{
						return null;
					}
				}
				catch (Exception e)
				{
					Log.Warn(e);
					return null;
				}
				finally
				{
					openFileDialog.Dispose();
					openFileDialog = null;
				}

				List<CloudMailMergeFields> result = new List<CloudMailMergeFields>();

				// From here on the message is changed: fields and recipients are reset and the
				// report becomes a blank document, before the new data is checked.
				Hide();
				// Set/guarantee things are empty
				IMPORTCSV_ResetFields();
				// Leaves only the current user as a recipient, so the data now comes from the
				// file.
				IMPORTCSV_ResetRecipients(TemplateWrapper.Item);

				ValidationReportControl.CreateNewDocument(false);

				Log.InfoFormat("Loaded file '{0}'", excelDataSource1.FileName);
				// A different path from the previous import drops the earlier errors, table and
				// view. On the first import, or when the same file is re-imported, only the path
				// is recorded and the populate calls below replace the data.
				if (!string.IsNullOrEmpty(CSVFileName) && excelDataSource1.FileName != CSVFileName)
				{
					Log.DebugFormat("New upload file: {0}", excelDataSource1.FileName);
					CSVFileName = excelDataSource1.FileName;
					ValidationErrors = null;
					ExcelDataTable = null;
					ExcelDataView = null;
				}
				else
				{
					CSVFileName = excelDataSource1.FileName;
				}

				List<string> availableFields = null;
				// CSV files are parsed into ExcelDataTable, and other formats are read through the
				// data source's schema and list.
				if (excelDataSource1.StreamDocumentFormat == ExcelDocumentFormat.Csv)
				{
					if (!IMPORTCSV_PopulateAvailableFieldsFromCSV(out availableFields))
					{
						// Returning the empty list, not null, tells the caller the file loaded but
						// had no usable email column.
						return result;
					}
				}
				else
				{
					if (!IMPORTCSV_PopulateAvailableFieldsFromXLS(out availableFields))
					{
						return result;
					}

					// NOTE: Always the SAME object - NOT a copy!
					ExcelDataView = ((IListSource)excelDataSource1).GetList() as DataView;
				}

				// Subscribers get the column list before the mode switch and validation run.
				CSVImported?.Invoke(this, new ImportCSVEventArgs(availableFields));

				SERVICE_SetMailMergeMode(MailMergeSender.MailMergeModes.CSV, null);

				// Runs validation with the report, which loads the template and then builds the
				// report through DocumentLoaded.
				VALIDATE_GetValidationErrors(true);

				IMPORTCSV_GetFields(result);

				return result;
			}
		}

		/// <summary>
		/// Raised by ImportCSV with the imported column names once a file is accepted.
		/// </summary>
		public event EventHandler<ImportCSVEventArgs> CSVImported;

		private bool IMPORTCSV_PopulateAvailableFieldsFromCSV(out List<string> availableFields)
		{
			using (Log.VerboseCall())
			{
				bool result = false;
				string errMsg = "";

				availableFields = new List<string>();
				try
				{
					// The parser reads the same header and empty-row options that ImportCSV set on
					// the data source. A null table means the parse failed, and errMsg explains
					// why.
					ExcelDataTable = MailMergeHelper.ParseCSV(excelDataSource1.FileName, excelDataSource1.SourceOptions.UseFirstRowAsHeader, excelDataSource1.SourceOptions.SkipEmptyRows, out errMsg);

					Log.DebugFormat("Validating import file '{0}'", excelDataSource1.FileName);
					if (ExcelDataTable != null)
					{
						Log.DebugFormat("Checking {0} columns", ExcelDataTable.Columns.Count);

						// Cleared so the email column is chosen again for each parsed file.
						CSVEmailFieldName = null;
						// Replace whitespace
						foreach (DataColumn col in ExcelDataTable.Columns)
						{
							// Spaces are removed from column names; for example, "First Name"
							// becomes "FirstName", and mapped field names must use the name
							// without spaces.
							col.ColumnName = col.ColumnName.Replace(" ", "");
							availableFields.Add(col.ColumnName);
							Log.DebugFormat("Column: {0}", col.ColumnName);
							// The last matching column wins. With "Email" and "Work Email", the
							// email field becomes "WorkEmail".
							if (col.ColumnName.ToLower().Contains("email"))
							{
								Log.DebugFormat("Setting email field to '{0}' column", col.ColumnName);
								CSVEmailFieldName = col.ColumnName;
							}
						}

						if (CSVEmailFieldName == null)
						{
							MessageBox.Show(
								new WindowHandle(Handle),
								@"We were unable to determine if any columns contain email addresses.  Please ensure there is one column containing the word 'email' (case is not important) and then we can successfully import the records for you.",
								@"Invalid Data Source",
								MessageBoxButtons.OK,
								MessageBoxIcon.Warning
							);
							return false;
						}
						result = true;
					}
					else
					{
						// A null table shows the parser's message, with a hint to close the file
						// if it is open elsewhere.
						MessageBox.Show(
							new WindowHandle(Handle),
							string.Format(@"An unexpected error occurred - exception details below. If you have the file you are importing from open, please close it and click the 'Add DataSource' button again.{0}{0}{1}",
								Environment.NewLine,
								errMsg
							)
						);
						return false;
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
				return result;
			}
		}

		private bool IMPORTCSV_PopulateAvailableFieldsFromXLS(out List<string> availableFields)
		{
			// Column names come from the schema read in ImportCSV and keep their spaces. The last
			// name containing "email" in any case becomes the email field.
			bool result = false;

			Log.DebugFormat("Validating import file '{0}'", excelDataSource1.FileName);
			availableFields = new List<string>();
			try
			{
				foreach (FieldInfo info in (List<DevExpress.DataAccess.Excel.FieldInfo>)excelDataSource1.Schema)
				{
					availableFields.Add(info.Name);
					Log.DebugFormat("Column: {0}", info.Name);
					if (info.Name.ToLower().Contains("email"))
					{
						Log.DebugFormat("Setting email field to '{0}' column", info.Name);
						CSVEmailFieldName = info.Name;
					}
				}

				if (CSVEmailFieldName == null)
				{
					MessageBox.Show(
						new WindowHandle(Handle),
						@"We were unable to determine if any columns contain email addresses.  Please ensure there is one column containing the word 'email' (case is not important) and then we can successfully import the records for you.",
						@"Invalid Data Source",
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning
					);
					return false;
				}
				result = true;
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
			return result;
		}

		private void IMPORTCSV_GetFields(List<CloudMailMergeFields> result)
		{
			// Adds one entry for each column of the parsed table and of the spreadsheet view. If
			// both are set, both contribute entries.
			if (ExcelDataTable != null)
			{
				foreach (DataColumn dc in ExcelDataTable.Columns)
				{
					CloudMailMergeFields field = new CloudMailMergeFields
					{
						FieldName = dc.ColumnName,
						FieldLabel = dc.Caption
					};

					result.Add(field);
				}
			}

			if (ExcelDataView != null)
			{
				foreach (ViewColumn dc in ExcelDataView.Columns)
				{
					CloudMailMergeFields field = new CloudMailMergeFields
					{
						FieldName = dc.Name,
						FieldLabel = dc.DisplayName
					};

					result.Add(field);
				}
			}
		}

		private void IMPORTCSV_ResetRecipients(Microsoft.Office.Interop.Outlook.MailItem mailItem)
		{
			// Empties the message's recipient list and adds the current user's address instead.
			// Every COM object obtained is released in the finally block.
			Microsoft.Office.Interop.Outlook.Recipients recipients = null;
			Microsoft.Office.Interop.Outlook.Recipient recipient = null;
			Microsoft.Office.Interop.Outlook.NameSpace nameSpace = null;
			Microsoft.Office.Interop.Outlook.Recipient currentUser = null;
			Microsoft.Office.Interop.Outlook.AddressEntry addressEntry = null;
			try
			{
				// Set up Recipients object
				recipients = mailItem.Recipients;
				nameSpace = addinModule.OutlookApp.Session;

				// This may throw if Outlook isn't fully available
				try
				{
					// If the current user cannot be read, the method returns before any recipient
					// is removed; the finally block still releases what was obtained.
					currentUser = nameSpace.CurrentUser;
				}
				catch (Exception)
				{
					Log.Error("Can't get Namespace.currentUser");
					return;
				}

				if (currentUser != null)
				{
					addressEntry = currentUser.AddressEntry;
				}

				try
				{
					// Outlook collections are 1-based. Removing from the last index down keeps the
					// remaining indexes valid while the loop runs.
					for (int i = recipients.Count; i > 0; i--)
					{
						recipients.Remove(i);
					}
				}
				catch (Exception e)
				{
					Log.ErrorFormat("Recipients clear error: {0}", e);
				}

				if (addressEntry != null)
				{
					recipient = recipients.Add(addressEntry.Address);
				}

				// Resolves the remaining entry, the current user, against the address book.
				recipients.ResolveAll();
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
			finally
			{
				if (recipients != null)
				{
					Marshal.ReleaseComObject(recipients);
				}
				recipients = null;

				if (recipient != null)
				{
					Marshal.ReleaseComObject(recipient);
				}
				recipient = null;

				if (nameSpace != null)
				{
					Marshal.ReleaseComObject(nameSpace);
				}
				nameSpace = null;

				if (currentUser != null)
				{
					Marshal.ReleaseComObject(currentUser);
				}
				currentUser = null;

				if (addressEntry != null)
				{
					Marshal.ReleaseComObject(addressEntry);
				}
				addressEntry = null;
			}
		}

		private void IMPORTCSV_ResetFields()
		{
			// Remove all "{{FieldName}}" style fields from the Outlook message.
			Word.Document wordEditor = null;
			Word.Range docContent = null;
			Word.Find wordFindTool = null;
			Word.Replacement wordReplaceWith = null;
			// Uses Word's wildcard find and replace on the inspector's editor. The Word objects
			// are released in the finally block.
			try
			{
				wordEditor = (InspectorObj as Inspector).WordEditor as Word.Document;
				docContent = wordEditor.Content;
				wordFindTool = docContent.Find;
				wordFindTool.ClearFormatting();

				// In Word wildcard syntax * matches any run of text, so everything from "{{" to
				// the next "}}" is matched; for example, "Hi {{FirstName}}," becomes "Hi ,".
				wordFindTool.Text = @"(\{\{*)(*\}\})";

				wordFindTool.Forward = true;
				// Search wraps around the document so the replace-all covers it from any starting
				// point.
				wordFindTool.Wrap = Word.WdFindWrap.wdFindContinue;
				// Format
				wordFindTool.Format = false;
				// Match Case
				wordFindTool.MatchCase = false;
				// Match whole word only
				wordFindTool.MatchWholeWord = false;
				// Match word forms. i.e. "use" would match "use", "used", "using", etc.
				wordFindTool.MatchAllWordForms = false;
				// Match sounds like
				wordFindTool.MatchSoundsLike = false;
				//Flexible Search
				wordFindTool.MatchWildcards = true;

				// Set the ReplaceText
				wordReplaceWith = wordFindTool.Replacement;
				wordReplaceWith.ClearFormatting();
				wordReplaceWith.Text = "";

				//Replace all matching text
				object replaceType = Word.WdReplace.wdReplaceAll;

				// The eleventh argument is the replace mode, here replace-all; all other arguments
				// are left at their defaults.
				wordFindTool.Execute(
					Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
					Type.Missing, Type.Missing, Type.Missing, replaceType, Type.Missing, Type.Missing, Type.Missing,
					Type.Missing
				);
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
			finally
			{
				if (wordEditor != null)
				{
					Marshal.ReleaseComObject(wordEditor);
				}
				wordEditor = null;

				if (docContent != null)
				{
					Marshal.ReleaseComObject(docContent);
				}
				docContent = null;

				if (wordFindTool != null)
				{
					Marshal.ReleaseComObject(wordFindTool);
				}
				wordFindTool = null;

				if (wordReplaceWith != null)
				{
					Marshal.ReleaseComObject(wordReplaceWith);
				}
				wordReplaceWith = null;
			}

			// Remove all "{{FieldName}}" style fields from the Outlook message Subject.
			string emailSubject = TemplateWrapper.Item.Subject;

			// If there is no subject there is nothing left to do.
			if (string.IsNullOrEmpty(emailSubject))
			{
				return;
			}

			// Collects every "{{...}}" run in the subject, then removes them. For example, "Offer
			// for {{City}} {{Name}}" gives two entries and becomes "Offer for  ", keeping both
			// spaces.
			List<string> strList = new List<string>();
			try
			{
				// Collect each {{Field}} in the subject
				int start = 0;
				do
				{
					try
					{
						// The search continues from the last closing "}}". An unmatched "{{" or no
						// further "{{" ends the loop.
						int iStartPos = emailSubject.IndexOf("{{", start, StringComparison.Ordinal);
						if (iStartPos == -1)
						{
							break;
						}
						int iEndPos = emailSubject.IndexOf("}}", iStartPos + 2, StringComparison.Ordinal);
						if (iEndPos == -1)
						{
							break;
						}
						start = iEndPos;

						// The text between the braces is taken and the braces are added back, so
						// the exact placeholder text is removed later.
						string strField = emailSubject.Substring(iStartPos + 2, iEndPos - iStartPos - 2);
						strList.Add("{{" + strField + "}}");
					}
					catch (Exception e)
					{
						Log.Error(e);
					}
				} while (start < emailSubject.Length);
			}
			catch (Exception e)
			{
				Log.Error(e);
			}

			// Remove the fields from the subject line
			try
			{
				foreach (string strPhase in strList)
				{
					emailSubject = emailSubject.Replace(strPhase, "");
				}
			}
			catch (Exception e)
			{
				Log.Error(e);
			}

			// The subject is written back only when a placeholder was removed, so the message is
			// not touched otherwise.
			if (TemplateWrapper.Item.Subject != emailSubject)
			{
				TemplateWrapper.Item.Subject = emailSubject;
			}
		}

		internal List<MailMergeRecipient> GETRECIPIENTS()
		{
			// Returns a copy of the current recipients as a list. CSV mode takes the active source
			// for parsed tables and builds recipients from the view for spreadsheets; Outlook mode
			// takes the active source. When no collection is found, ToList throws
			// ArgumentNullException.
			MailMergeRecipients recipients = null;
			if (MailMergeMode == MailMergeSender.MailMergeModes.CSV)
			{
				if (ExcelDataTable != null)
				{
					recipients = ActiveDataSourceInfo.DataSource as MailMergeRecipients;
					Log.VerboseFormat("CSV mode: {0} recipients (active)", recipients?.Count);
				}
				else if (ExcelDataView != null)
				{
					recipients = GETRECIPIENTS_FromExcelDataSource();
					Log.VerboseFormat("CSV mode: {0} recipients", recipients?.Count);
				}
				else
				{
					Log.Error("Unexpected - null ExcelDataView");
				}
			}
			else
			{
				recipients = ActiveDataSourceInfo.DataSource as MailMergeRecipients;
				Log.VerboseFormat("Address Book mode: {0} recipients (active)", recipients?.Count);
			}
			return recipients.ToList();
		}

		private MailMergeRecipients GETRECIPIENTS_FromExcelDataSource()
		{
			using (Log.VerboseCall())
			{
				// Builds one recipient for each view row by copying every non-null cell into the
				// recipient under its column name.
				MailMergeRecipients result = new MailMergeRecipients(null);
				try
				{
					Log.DebugFormat("Checking {0} records in Excel datasource", ExcelDataView.Count);
					for (int rowindex = 0; rowindex < ExcelDataView.Count; rowindex++)
					{
						ViewRow row = ExcelDataView[rowindex] as ViewRow;
						try
						{
							MailMergeRecipient recip = new MailMergeRecipient();
							foreach (ViewColumn col in ExcelDataView.Columns)
							{
								object val = col.GetValue(row);
								if (val != null)
								{
									try
									{
										// A column the recipient does not accept is logged and
										// skipped, and the rest of the row is still copied.
										recip[col.Name] = val.ToString();
									}
									catch (Exception e)
									{
										Log.WarnFormat("Can't write value {0} to column {1} because of error {2}", val, col.Name, e);
									}
								}
							}

							// Rows whose EmailAddress is empty after the copy are left out, so
							// list positions can differ from view row numbers.
							if (!string.IsNullOrEmpty(recip.EmailAddress))
							{
								result.Add(recip);
							}
						}
						catch (Exception e)
						{
							Log.Error(e);
						}
					}
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
				return result;
			}
		}

		#region SERVICE METHODS

		private void DesktopMailMergeValidationRegion_ADXAfterFormShow()
		{
		}

		#endregion

		/// <summary>
		/// Disposes the designer-created components, including the spell checker, before the base
		/// form is disposed.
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
		/// Designer setup. It creates the spell checker, the Snap report control and the Excel data
		/// source with a default four-field schema and CSV options, which ImportCSV later replaces.
		/// It also wires the before-show and after-show events that link the form to its template
		/// wrapper.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			DevExpress.XtraSpellChecker.OptionsSpelling optionsSpelling1 = new DevExpress.XtraSpellChecker.OptionsSpelling();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesktopMailMergeValidationRegion));
			FieldInfo fieldInfo1 = new FieldInfo();
			FieldInfo fieldInfo2 = new FieldInfo();
			FieldInfo fieldInfo3 = new FieldInfo();
			FieldInfo fieldInfo4 = new FieldInfo();
			CsvSourceOptions csvSourceOptions1 = new CsvSourceOptions();
			this.spellChecker1 = new SpellChecker(this.components);
			this.ValidationReportControl = new SnapControl();
			this.excelDataSource1 = new ExcelDataSource();
			this.SuspendLayout();
			// 
			// spellChecker1
			// 
			this.spellChecker1.Culture = new System.Globalization.CultureInfo("en-US");
			this.spellChecker1.ParentContainer = null;
			// 
			// ValidationReportControl
			// 
			this.ValidationReportControl.ActiveViewType = DevExpress.XtraRichEdit.RichEditViewType.Simple;
			this.ValidationReportControl.Dock = DockStyle.Fill;
			this.ValidationReportControl.Location = new Point(0, 0);
			this.ValidationReportControl.Name = "ValidationReportControl";
			this.ValidationReportControl.Options.SnapMailMergeVisualOptions.DataSourceName = null;
			this.ValidationReportControl.Size = new Size(941, 315);
			this.ValidationReportControl.SpellChecker = this.spellChecker1;
			this.spellChecker1.SetSpellCheckerOptions(this.ValidationReportControl, optionsSpelling1);
			this.ValidationReportControl.TabIndex = 0;
			// 
			// excelDataSource1
			// 
			this.excelDataSource1.FileName = "";
			this.excelDataSource1.Name = "excelDataSource1";
			this.excelDataSource1.ResultSchemaSerializable = resources.GetString("excelDataSource1.ResultSchemaSerializable");
			fieldInfo1.Name = "FirstName";
			fieldInfo1.Type = typeof(string);
			fieldInfo2.Name = "LastName";
			fieldInfo2.Type = typeof(string);
			fieldInfo3.Name = "Full_Name";
			fieldInfo3.Type = typeof(string);
			fieldInfo4.Name = "Email";
			fieldInfo4.Type = typeof(string);
			this.excelDataSource1.Schema.AddRange(new FieldInfo[] {
				fieldInfo1,
				fieldInfo2,
				fieldInfo3,
				fieldInfo4});
			csvSourceOptions1.Culture = new System.Globalization.CultureInfo("");
			csvSourceOptions1.DetectNewlineType = true;
			csvSourceOptions1.DetectValueSeparator = true;
			this.excelDataSource1.SourceOptions = csvSourceOptions1;
			// 
			// DesktopMailMergeValidationRegion
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.ClientSize = new Size(941, 315);
			this.Controls.Add(this.ValidationReportControl);
			this.Location = new Point(0, 0);
			this.Name = "DesktopMailMergeValidationRegion";
			this.Text = "DesktopMailMergeValidationReportRegion";
			this.ADXBeforeFormShow += new ADXOlForm.BeforeFormShow_EventHandler(this.BEFOREFORMSHOW);
			this.ADXAfterFormShow += new ADXOlForm.AfterFormShow_EventHandler(this.AFTERFORMSHOW);
			this.ResumeLayout(false);
		}
	}
}
