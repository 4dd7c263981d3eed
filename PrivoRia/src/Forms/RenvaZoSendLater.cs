using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PrivoRia.Forms
{
    /// <summary>
    /// "Send later" dialog of the cloud mail merge: the caller puts the proposed date and time in
    /// dateNavigator1.EditValue, shows the dialog, and on OK reads the chosen DateTime back.
    /// </summary>
    public class RenvaZoSendLater : Form
    {
        /// <summary>
        /// Date and time picker whose EditValue is the DateTime it shows.
        /// </summary>
        public class SendLaterDatePicker : DateTimePicker
        {
            public object EditValue
            {
                get { return Value; }
                set { Value = Convert.ToDateTime(value, CultureInfo.CurrentCulture); }
            }
        }

        public readonly Button cmdOK;
        public readonly SendLaterDatePicker dateNavigator1;

        public RenvaZoSendLater()
        {
            Text = "Send Later";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(340, 110);

            var label = new Label { Text = "Send this mail merge on:", Location = new Point(12, 12), AutoSize = true };
            dateNavigator1 = new SendLaterDatePicker
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "dddd, MMMM d, yyyy  h:mm tt",
                Location = new Point(12, 36),
                Size = new Size(316, 22)
            };
            cmdOK = new Button { Text = "Schedule", DialogResult = DialogResult.OK, Location = new Point(172, 74) };
            var cmdCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(253, 74) };
            Controls.AddRange(new Control[] { label, dateNavigator1, cmdOK, cmdCancel });
            AcceptButton = cmdOK;
            CancelButton = cmdCancel;
        }
    }
}
