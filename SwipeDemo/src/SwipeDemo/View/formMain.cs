using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SwipeDemo.Controller;
using SwipeDemo.Model;

namespace SwipeDemo.View
{
    /// <summary>
    /// The demo's window: the states of the swipe reader and the ePass reader, the swipe reader's
    /// firmware, and the data last read of each kind with its read time.
    /// </summary>
    class formMain : Form
    {
        private static readonly Dictionary<ScanDataTypes, string> captions = new Dictionary<ScanDataTypes, string>
        {
            { ScanDataTypes.Mrz, "MRZ" },
            { ScanDataTypes.Msr, "MSR track" },
            { ScanDataTypes.Bcr, "Barcode" },
            { ScanDataTypes.Chip, "Chip card ATR" },
            { ScanDataTypes.RfidDg1, "Chip MRZ" },
            { ScanDataTypes.RfidDg2, "Chip face" },
        };

        private readonly TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
        private readonly Label labelSwipeReader, labelFirmware, labelEPass;
        private readonly Dictionary<ScanDataTypes, Label> captionLabels = new Dictionary<ScanDataTypes, Label>();
        private readonly Dictionary<ScanDataTypes, Control> dataControls = new Dictionary<ScanDataTypes, Control>();

        public bool DeviceConnected { get; private set; }

        /// <summary>True once an ePass reader was reported, and it stays true.</summary>
        public bool DeviceSupportsEpass { get; private set; }

        public string Firmware
        {
            get { return labelFirmware.Text; }
            set { labelFirmware.Text = value; }
        }

        public formMain()
        {
            Text = "SwipeDemo";
            Size = new Size(760, 560);
            labelSwipeReader = AddRow("Swipe reader", new Label()).Item2;
            labelFirmware = AddRow("", new Label()).Item2;
            labelEPass = AddRow("ePass reader", new Label()).Item2;
            foreach (var caption in captions)
            {
                var row = AddRow(caption.Value, caption.Key == ScanDataTypes.RfidDg2 ? new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(120, 160) } : (Control)new Label { Font = new Font(FontFamily.GenericMonospace, 9) });
                captionLabels[caption.Key] = row.Item1;
                dataControls[caption.Key] = row.Item2;
            }
            Controls.Add(table);
            SwitchConnectSwipeReader(false);
            SwitchConnectEPass(false);
        }

        private Tuple<Label, T> AddRow<T>(string caption, T control) where T : Control
        {
            var label = new Label { Text = caption, AutoSize = true };
            control.AutoSize = !(control is PictureBox);
            table.Controls.Add(label);
            table.Controls.Add(control);
            return Tuple.Create(label, control);
        }

        /// <summary>Runs the action on the window's thread: directly when already there (or before the window exists), else queued.</summary>
        public void UIThread(Action action)
        {
            if (InvokeRequired)
                BeginInvoke(action);
            else if (!IsDisposed)
                action();
        }

        public void SwitchConnectSwipeReader(bool connected)
        {
            DeviceConnected = connected;
            UIThread(() => labelSwipeReader.Text = connected ? "connected" : "not connected");
        }

        public void SwitchConnectEPass(bool connected)
        {
            DeviceSupportsEpass |= connected;
            UIThread(() => labelEPass.Text = connected ? "ready" : "not connected");
        }

        /// <summary>Shows the current data of the type from MainController's data set.</summary>
        public void HandleScannedData(ScanDataTypes type)
        {
            // A new MRZ may have cleared the chip data (MainController.OnDataScanned): those rows are shown anew.
            if (type == ScanDataTypes.Mrz)
            {
                HandleScannedData(ScanDataTypes.RfidDg1);
                HandleScannedData(ScanDataTypes.RfidDg2);
            }
            ScanData data = MainController.Instance.CurrentScanDataSet.Get(type);
            captionLabels[type].Text = captions[type] + (data?.Duration > 0 ? string.Format(" ({0:0} ms)", data.Duration) : "");
            if (dataControls[type] is PictureBox picture)
                picture.Image = data?.Data as Image;
            else if (data?.Data is byte[] bytes)
                dataControls[type].Text = new string(Encoding.ASCII.GetString(bytes).Where(c => !char.IsControl(c)).ToArray());
            else
                dataControls[type].Text = data?.Data as string;
        }
    }
}
