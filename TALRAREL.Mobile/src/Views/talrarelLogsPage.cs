/*
 * Shows the stored log entries of one chosen type as an HTML table in a web view and lets the user
 * email them. The constructor builds the header, content and footer, fills the picker from the log
 * type enum, then calls LoadLogs once; each picker change calls LoadLogs again. LoadLogs also
 * keeps a plain-text copy of the rows in sLogs and enables the email button only when rows exist.
 * The email handler first awaits CheckStoragePermission and then sends sLogs. On success with the
 * checkbox ticked, it deletes logs of the picked type and pops the page.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using TALRAREL.Mobile.Controls;
using Xamarin.Forms;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Interfaces;

namespace TALRAREL.Mobile.Views
{
	public class talrarelLogsPage : talrarelBaseContentPage
	{
		talrarelStackLayout layoutMain;
		talrarelStackLayout layoutContent;
		talrarelStackLayout layoutHeader;
		talrarelStackLayout layoutFooter;

		talrarelLabel labelTitle;
		talrarelPicker pickerLogType;

		talrarelWebView webviewLogs;
		talrarelCheckBox checkboxDeleteLogs;
		talrarelButton buttonEmailLogs;

		/// <summary>
		/// Set once from the constructor argument; picker changes pass their type straight to
		/// LoadLogs and do not update this field.
		/// </summary>
		talrarelDatabaseLogging.talrarelLogType logType;
		/// <summary>
		/// Holds the rows from the last load as tab-separated text, one row per line. This is what
		/// the email button sends, and it is empty when the last load found nothing.
		/// </summary>
		string sLogs = string.Empty;
		/// <summary>
		/// The parameterless form opens the page on ERROR logs.
		/// </summary>
		public talrarelLogsPage() : this (talrarelDatabaseLogging.talrarelLogType.ERROR)
		{
		}

		public talrarelLogsPage(talrarelDatabaseLogging.talrarelLogType LogType) : base(0L, "", "") 
		{
			try
			{
				logType = LogType;
				labelTitle = new talrarelLabel() { Text = "Logs", HorizontalOptions = LayoutOptions.Start, LabelType = LabelTypes.SectionSubTitle };

				pickerLogType = new talrarelPicker() { Title = "Log Type", Caption = "Log Type", CaptionWidth = 70, HorizontalOptions = LayoutOptions.EndAndExpand, WidthRequest = 170};
				foreach (talrarelDatabaseLogging.talrarelLogType type in Enum.GetValues(typeof(talrarelDatabaseLogging.talrarelLogType)))
				{
					pickerLogType.Items.Add(type.ToString());
				}
				// Picker items are the enum names, so looking up LogType.ToString() selects the
				// matching entry; for example ERROR selects the index at which the loop added
				// "ERROR".
				pickerLogType.SelectedIndex = pickerLogType.Items.IndexOf(LogType.ToString());
				pickerLogType.SelectedIndexChanged += (sender, args) =>
				{
					// The picker text is parsed back to the enum value; this local shadows the
					// field, which keeps the constructor's type.
					talrarelDatabaseLogging.talrarelLogType logType = (talrarelDatabaseLogging.talrarelLogType)Enum.Parse(typeof(talrarelDatabaseLogging.talrarelLogType), pickerLogType.Items[pickerLogType.SelectedIndex]);
					LoadLogs(logType);
				};

				layoutHeader = new talrarelStackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand,
					Children = 
					{
						labelTitle,
						pickerLogType,
					}
				};

				webviewLogs = new talrarelWebView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
				layoutContent = new talrarelStackLayout() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, 
					Children = 
					{
						webviewLogs
					}
				};

				checkboxDeleteLogs = new talrarelCheckBox() { Caption = "Delete logs on send", CaptionPosition = talrarelBaseInput.CaptionPositions.Right, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, AccessibilityID = "acc_id_chk_delete"};
				buttonEmailLogs = new talrarelButton() { Text = "Email Logs", IsPrimary = true, HorizontalOptions = LayoutOptions.EndAndExpand, VerticalOptions = LayoutOptions.Center, AccessibilityID = "acc_id_btn_email" };
				buttonEmailLogs.Clicked += async (sender, args) =>
				{
					if (await CheckStoragePermission())
					{
						bool isSent = DependencyService.Get<IEmail>().SendLogs(sLogs);
						// Deletion and closing happen only when the send reports success and the
						// box is ticked; a successful send without the box leaves the page open
						// and the logs intact.
						if (isSent && checkboxDeleteLogs.IsChecked)
						{
							talrarelDatabaseLogDAL dal = new talrarelDatabaseLogDAL();
							// Deletion follows the type the picker currently shows.
							dal.DeleteLogs((talrarelDatabaseLogging.talrarelLogType)Enum.Parse(typeof(talrarelDatabaseLogging.talrarelLogType), pickerLogType.Items[pickerLogType.SelectedIndex]));
							Navigation.PopAsync(true);
						}
						else if (!isSent)
						{
							// Shown whenever SendLogs returns false.
							DisplayToast("Your app does not have Storage Permission", ToastType.Error, "Storage Permission Denied");
						}
					}
				};

				layoutFooter = new talrarelStackLayout() { 
					Orientation = StackOrientation.Horizontal, 
					VerticalOptions = LayoutOptions.End, 
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Children =
					{
						checkboxDeleteLogs,
						buttonEmailLogs
					}
				};

				layoutMain = new talrarelStackLayout() { Padding = 5,
					Children =
					{
						layoutHeader,
						layoutContent,
						layoutFooter
					}
				};

				this.Title = "Logs";
				this.Content = layoutMain;
				// Runs after buttonEmailLogs exists, because LoadLogs sets its IsEnabled.
				LoadLogs(logType);

			}
			catch (Exception ex)
			{
				// Any exception while building is written as an ERROR log entry instead of being
				// rethrown, so the page can open with only part of its content set.
				talrarelDatabaseLogging.LogMessage(ex.Message + ": " + ex.StackTrace + ". Source: LogsPage.", talrarelDatabaseLogging.talrarelLogType.ERROR, "", "", "", "");
			}
		}

		/// <summary>
		/// Appends one table row per log of the given type, then swaps the table into the
		/// #INSERTHERE# placeholder of the page skeleton. Log values go into the cells as they are,
		/// with no HTML encoding.
		/// </summary>
		void LoadLogs(talrarelDatabaseLogging.talrarelLogType logType)
		{
			StringBuilder logIDs = new StringBuilder();
			StringBuilder sbHtml = new StringBuilder();
			StringBuilder sbLogs = new StringBuilder();

			talrarelDatabaseLogDAL dal = new talrarelDatabaseLogDAL();

			sbHtml.Append("<!DOCTYPE html><html lang=\\\"en\\\"><head></head><body>#INSERTHERE#</body></html>");

			sbLogs.Append("<table cellspacing=\\\"5\\\" cellpadding=\\\"5\\\" style = \\\"width:100%\\\">");

			var logs = dal.GetLogs(logType);
			// Null and empty results take the same path: a single "No results found." row, an
			// empty sLogs and a disabled email button.
			if (logs != null && logs.Count > 0)
			{
				foreach (DatabaseLog result in logs)
				{
					sbLogs.Append("<tr>");

					sbLogs.AppendFormat("<td>{0}</td>", result.LogType);
					sbLogs.AppendFormat("<td>{0}</td>", result.LogDescription);
					sbLogs.Append("</tr>");

					logIDs.AppendFormat("{0}\t{1}\n", result.LogType, result.LogDescription);
				}

				sLogs = logIDs.ToString();
				buttonEmailLogs.IsEnabled = true;
			}
			else
			{
				sbLogs.Append("<tr><td>No results found.</td></tr>");
				sLogs = string.Empty;
				buttonEmailLogs.IsEnabled = false;
			}

			sbLogs.Append("</table>");

			sbHtml = sbHtml.Replace("#INSERTHERE#", sbLogs.ToString());

			var result1 = new HtmlWebViewSource();
			result1.Html = sbHtml.ToString();
			webviewLogs.Source = result1;
		}

		/// <summary>
		/// Returns true at once when storage permission is already granted. Otherwise it may show a
		/// rationale toast, requests the permission and returns true only if the request reports
		/// Granted. If the result has no storage entry, the earlier status stays, so the answer is
		/// false; any exception also yields false.
		/// </summary>
		async Task<bool> CheckStoragePermission()
		{
			try
			{
				PermissionStatus permissionStatus = await talrarelPermissionManager.CheckPermissionStatusAsync(PermissionType.Storage);
				if (permissionStatus != PermissionStatus.Granted)
				{
					//--- Hey we need this permission otherwise some functionalities wont work.
					if (await talrarelPermissionManager.ShouldShowRequestPermissionRationaleAsync(PermissionType.Storage))
					{
						DisplayToast("The App requires storage permission. Please grant the permission and try again", ToastType.Information, "");
					}

					//--- Request the permission
					var statuses = await talrarelPermissionManager.RequestPermissionsAsync(PermissionType.Storage);

					if (statuses.ContainsKey(PermissionType.Storage))
					{
						permissionStatus = statuses[PermissionType.Storage];
					}

					if (permissionStatus == PermissionStatus.Granted)
					{
						return true;
					}
					return false;
				}
				else
				{
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

	}
}
