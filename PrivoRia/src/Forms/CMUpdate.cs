/*
 * Shows an update prompt where the user either installs now or picks a snooze delay, which is
 * written to the settings object passed to the constructor. The caller may fill the notes box
 * through SetReleaseNotes. Load preselects the first delay. Both buttons close the form after
 * their action, even when that action threw and was only logged.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using TorneLin;
using PrivoRia.Properties;

namespace PrivoRia.Forms
{
    public partial class CMUpdate : Form
    {
        private CMSettings settings;

        public CMUpdate(CMSettings settingsParam)
        {
            try
            {
                InitializeComponent();

                settings = settingsParam;
            }
            catch (Exception ex)
            {
                Log.Error(nameof(CMUpdate), ex);
            }
        }

        /// <summary>
        /// Static initialization runs before any constructor, so Log is ready for the constructor's
        /// catch block even though it is declared below it.
        /// </summary>
        static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.CMUpdate");

        public void SetReleaseNotes(XmlNode releaseNotes)
        {
            try
            {
                richTextBoxReleaseNotes.Clear();

                if (releaseNotes != null)
                {
                    richTextBoxReleaseNotes.Rtf = Resources.ReleaseNotes_Template;
                    // Selects the template's first line so that the first title replaces it; if
                    // the template text is empty, Lines[0] throws and the error is only logged.
                    richTextBoxReleaseNotes.Select(0, richTextBoxReleaseNotes.Lines[0].Length);

                    foreach (XmlNode itemNode in releaseNotes.ChildNodes)
                    {
                        if (itemNode.Name == "title")
                        {
                            // Replacing the selection leaves a zero-length selection after the
                            // inserted text, so a later title is inserted there instead of
                            // replacing anything.
                            richTextBoxReleaseNotes.SelectedText = itemNode.InnerText;
                        }
                        else if (itemNode.Name == "bullet")
                        {
                            // Bullets always go to the end of the text, whatever the selection is;
                            // child nodes with other names are skipped.
                            richTextBoxReleaseNotes.AppendText(itemNode.InnerText + Environment.NewLine);
                        }
                    }
                }
                else
                {
                    richTextBoxReleaseNotes.Text = "New version description not found.";
                }

                richTextBoxReleaseNotes.SelectionStart = 0;
            }
            catch (Exception ex)
            {
                Log.Error(nameof(CMUpdate) + "." + nameof(SetReleaseNotes), ex);
            }
        }

        private void CMUpdate_Load(object sender, EventArgs e)
        {
            try
            {
                // Index 0 is the first item, "1 day", which becomes the delay if the user snoozes
                // without choosing.
                comboBoxRemind.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Log.Error(nameof(CMUpdate) + "." + nameof(CMUpdate_Load), ex);
            }
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            try
            {
                AddinModule.CurrentInstance.InstallUpdate();
            }
            catch (Exception ex)
            {
                Log.Error(nameof(CMUpdate) + "." + nameof(btnInstall_Click), ex);
            }

            Close();
        }

        private void btnSnooze_Click(object sender, EventArgs e)
        {
            try
            {
                // Item text outside these cases leaves UpdateReminder unchanged, but the settings
                // are still saved. For example, picking "1 week" gives midnight of today plus 7
                // days.
                switch (comboBoxRemind.GetItemText(comboBoxRemind.SelectedItem))
                {
                    case "1 day":
                        settings.UpdateReminder = DateTime.Today.AddDays(1);
                        break;
                    case "2 days":
                        settings.UpdateReminder = DateTime.Today.AddDays(2);
                        break;
                    case "3 days":
                        settings.UpdateReminder = DateTime.Today.AddDays(3);
                        break;
                    case "4 days":
                        settings.UpdateReminder = DateTime.Today.AddDays(4);
                        break;
                    case "1 week":
                        settings.UpdateReminder = DateTime.Today.AddDays(7);
                        break;
                    case "2 weeks":
                        settings.UpdateReminder = DateTime.Today.AddDays(14);
                        break;
                    case "Never":
                        // DateTime.MaxValue is later than any other date, so no date ever reaches
                        // it.
                        settings.UpdateReminder = DateTime.MaxValue;
                        break;
                }

                // The add-in reloads its settings only when Save reports success.
                if (settings.Save())
                {
                    AddinModule.CurrentInstance.RefreshSettings();
                }
            }
            catch (Exception ex)
            {
                Log.Error(nameof(CMUpdate) + "." + nameof(btnSnooze_Click), ex);
            }

            Close();
        }
    }
}
