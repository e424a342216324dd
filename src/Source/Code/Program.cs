/*
 * Previews a random particle burst drawn into a square bitmap and can write it out as a numbered
 * PNG sequence or store its settings as XML. A timer invalidates the form at the chosen frame
 * rate. Each Paint reads the numeric controls, draws one frame with the shared random generator
 * and blits it, centered, into the area between the settings panel and the status bar. The
 * generator is reseeded whenever the frame counter reaches a multiple of the frame count, so the
 * preview loops. Saving PNGs only sets the counter to -1; the following paints write the files.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using System.Xml;
using System.IO;
using System.Globalization;

namespace Glow {
	public class BulletmakerForm : Form {
		/// <summary>
		/// Optional backdrop loaded from Background.png in the working directory; when present it
		/// replaces the color or gray fill in PaintBullet.
		/// </summary>
		Image background;
		/// <summary>
		/// Drawing area from the bottom of the settings panel to the top of the status bar,
		/// recomputed on every resize.
		/// </summary>
		Rectangle screenRectangle;
		/// <summary>
		/// Frame counter shared by PaintBullet and the save handler. Values 0 to frameCount-1 mean
		/// a PNG sequence is being written. int.MaxValue means idle, and the first paint after it
		/// jumps to frameCount.
		/// </summary>
		int currentFrameNumber = int.MaxValue;

		/// <summary>
		/// Seed 0 is also used on every reseed, so every loop of the preview and every saved
		/// sequence repeats the same particle layout for the same settings.
		/// </summary>
		Random rand = new Random(0);

		/// <summary>
		/// Invariant culture, so saved XML numbers always use a dot decimal separator and load the
		/// same on any locale.
		/// </summary>
		NumberFormatInfo format = CultureInfo.InvariantCulture.NumberFormat;

		public BulletmakerForm() {
			InitializeComponent();
			// These styles give double-buffered, flicker-free repaints, which matters because the
			// timer repaints the whole form many times a second.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			
			string backgroundfile = "Background.png";
			if (File.Exists(backgroundfile)) {
				background = Image.FromFile(backgroundfile);
			}

			// CodeBase is a file URI, so GetDirectoryName leaves a "file:\" prefix that is
			// stripped here to get a plain folder path.
			openFileDialog.InitialDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace(@"file:\", string.Empty);
			saveFileDialog.InitialDirectory = openFileDialog.InitialDirectory;
		}

		#region Windows Form Designer generated code

		private System.Windows.Forms.NumericUpDown numericUpDownSinX;
		private System.Windows.Forms.NumericUpDown numericUpDownCosX;
		private System.Windows.Forms.NumericUpDown numericUpDownSinY;
		private System.Windows.Forms.NumericUpDown numericUpDownCosY;
		private System.Windows.Forms.Panel panelSettings;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelTrail;
		private System.Windows.Forms.NumericUpDown numericUpDownTrail;
		private System.Windows.Forms.Label labelThickness;
		private System.Windows.Forms.NumericUpDown numericUpDownThickness;
		private System.Windows.Forms.Label labelSize;
		private System.Windows.Forms.NumericUpDown numericUpDownSize;
		private System.Windows.Forms.NumericUpDown numericUpDownCount;
		private System.Windows.Forms.Label labelCount;
		private System.Windows.Forms.Label labelCosY;
		private System.Windows.Forms.Label labelSinY;
		private System.Windows.Forms.Label labelCosX;
		private System.Windows.Forms.Label labelSinX;
		private System.Windows.Forms.NumericUpDown numericUpDownBitmapSize;
		private System.Windows.Forms.Label labelBitmapSize;
		private System.Windows.Forms.NumericUpDown numericUpDownFrames;
		private System.Windows.Forms.Label labelFrames;
		private System.Windows.Forms.NumericUpDown numericUpDownSpeed;
		private System.Windows.Forms.Label labelSpeed;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.CheckBox checkBoxBorder;
		private System.Windows.Forms.Button buttonLoad;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Button buttonColor;
		private Timer timerRefresh;
		private System.Windows.Forms.ColorDialog colorDialog;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// Releases the timer, which was created in the components container.
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BulletmakerForm));
			this.timerRefresh = new Timer(components);
			this.numericUpDownSinX = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownCosX = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownSinY = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownCosY = new System.Windows.Forms.NumericUpDown();
			this.panelSettings = new System.Windows.Forms.Panel();
			this.buttonColor = new System.Windows.Forms.Button();
			this.buttonLoad = new System.Windows.Forms.Button();
			this.buttonSave = new System.Windows.Forms.Button();
			this.numericUpDownSpeed = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownFrames = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownBitmapSize = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownCount = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownThickness = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownSize = new System.Windows.Forms.NumericUpDown();
			this.numericUpDownTrail = new System.Windows.Forms.NumericUpDown();
			this.labelCount = new System.Windows.Forms.Label();
			this.labelTrail = new System.Windows.Forms.Label();
			this.labelSize = new System.Windows.Forms.Label();
			this.labelCosY = new System.Windows.Forms.Label();
			this.labelSinY = new System.Windows.Forms.Label();
			this.labelCosX = new System.Windows.Forms.Label();
			this.labelSinX = new System.Windows.Forms.Label();
			this.labelSpeed = new System.Windows.Forms.Label();
			this.labelFrames = new System.Windows.Forms.Label();
			this.labelBitmapSize = new System.Windows.Forms.Label();
			this.labelThickness = new System.Windows.Forms.Label();
			this.checkBoxBorder = new System.Windows.Forms.CheckBox();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.colorDialog = new System.Windows.Forms.ColorDialog();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSinX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCosX)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSinY)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCosY)).BeginInit();
			this.panelSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSpeed)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrames)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownBitmapSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCount)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownThickness)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTrail)).BeginInit();
			this.SuspendLayout();
			// 
			// timerRefresh
			// 
			this.timerRefresh.Enabled = true;
			this.timerRefresh.Interval = 40;
			this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
			// 
			// numericUpDownSinX
			// 
			this.numericUpDownSinX.Location = new System.Drawing.Point(446, 12);
			this.numericUpDownSinX.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.numericUpDownSinX.Name = "numericUpDownSinX";
			this.numericUpDownSinX.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownSinX.TabIndex = 15;
			this.numericUpDownSinX.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			// 
			// numericUpDownCosX
			// 
			this.numericUpDownCosX.Location = new System.Drawing.Point(446, 38);
			this.numericUpDownCosX.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.numericUpDownCosX.Name = "numericUpDownCosX";
			this.numericUpDownCosX.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownCosX.TabIndex = 17;
			this.numericUpDownCosX.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
			// 
			// numericUpDownSinY
			// 
			this.numericUpDownSinY.Location = new System.Drawing.Point(446, 64);
			this.numericUpDownSinY.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.numericUpDownSinY.Name = "numericUpDownSinY";
			this.numericUpDownSinY.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownSinY.TabIndex = 19;
			this.numericUpDownSinY.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// numericUpDownCosY
			// 
			this.numericUpDownCosY.Location = new System.Drawing.Point(446, 90);
			this.numericUpDownCosY.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
			this.numericUpDownCosY.Name = "numericUpDownCosY";
			this.numericUpDownCosY.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownCosY.TabIndex = 21;
			this.numericUpDownCosY.Value = new decimal(new int[] {
            7,
            0,
            0,
            0});
			// 
			// panelSettings
			// 
			this.panelSettings.Controls.Add(this.buttonColor);
			this.panelSettings.Controls.Add(this.buttonLoad);
			this.panelSettings.Controls.Add(this.buttonSave);
			this.panelSettings.Controls.Add(this.numericUpDownSpeed);
			this.panelSettings.Controls.Add(this.numericUpDownFrames);
			this.panelSettings.Controls.Add(this.numericUpDownBitmapSize);
			this.panelSettings.Controls.Add(this.numericUpDownCount);
			this.panelSettings.Controls.Add(this.numericUpDownThickness);
			this.panelSettings.Controls.Add(this.numericUpDownSize);
			this.panelSettings.Controls.Add(this.numericUpDownTrail);
			this.panelSettings.Controls.Add(this.numericUpDownSinX);
			this.panelSettings.Controls.Add(this.numericUpDownCosX);
			this.panelSettings.Controls.Add(this.numericUpDownSinY);
			this.panelSettings.Controls.Add(this.numericUpDownCosY);
			this.panelSettings.Controls.Add(this.labelCount);
			this.panelSettings.Controls.Add(this.labelTrail);
			this.panelSettings.Controls.Add(this.labelSize);
			this.panelSettings.Controls.Add(this.labelCosY);
			this.panelSettings.Controls.Add(this.labelSinY);
			this.panelSettings.Controls.Add(this.labelCosX);
			this.panelSettings.Controls.Add(this.labelSinX);
			this.panelSettings.Controls.Add(this.labelSpeed);
			this.panelSettings.Controls.Add(this.labelFrames);
			this.panelSettings.Controls.Add(this.labelBitmapSize);
			this.panelSettings.Controls.Add(this.labelThickness);
			this.panelSettings.Controls.Add(this.checkBoxBorder);
			this.panelSettings.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSettings.Location = new System.Drawing.Point(0, 0);
			this.panelSettings.Name = "panelSettings";
			this.panelSettings.Size = new System.Drawing.Size(664, 122);
			this.panelSettings.TabIndex = 0;
			// 
			// buttonColor
			// 
			this.buttonColor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonColor.Location = new System.Drawing.Point(512, 62);
			this.buttonColor.Name = "buttonColor";
			this.buttonColor.Size = new System.Drawing.Size(48, 23);
			this.buttonColor.TabIndex = 26;
			this.buttonColor.Text = "&Color";
			this.buttonColor.Click += new System.EventHandler(this.buttonColor_Click);
			// 
			// buttonLoad
			// 
			this.buttonLoad.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonLoad.Location = new System.Drawing.Point(512, 10);
			this.buttonLoad.Name = "buttonLoad";
			this.buttonLoad.Size = new System.Drawing.Size(140, 23);
			this.buttonLoad.TabIndex = 22;
			this.buttonLoad.Text = "&Load... (F3)";
			this.buttonLoad.Click += new System.EventHandler(this.buttonLoad_Click);
			// 
			// buttonSave
			// 
			this.buttonSave.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonSave.Location = new System.Drawing.Point(512, 36);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(140, 23);
			this.buttonSave.TabIndex = 23;
			this.buttonSave.Text = "&Save as... (F2)";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// numericUpDownSpeed
			// 
			this.numericUpDownSpeed.Location = new System.Drawing.Point(136, 90);
			this.numericUpDownSpeed.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
			this.numericUpDownSpeed.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownSpeed.Name = "numericUpDownSpeed";
			this.numericUpDownSpeed.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownSpeed.TabIndex = 5;
			this.numericUpDownSpeed.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
			this.numericUpDownSpeed.ValueChanged += new System.EventHandler(this.numericUpDownSpeed_ValueChanged);
			// 
			// numericUpDownFrames
			// 
			this.numericUpDownFrames.Location = new System.Drawing.Point(136, 38);
			this.numericUpDownFrames.Maximum = new decimal(new int[] {
            3600,
            0,
            0,
            0});
			this.numericUpDownFrames.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownFrames.Name = "numericUpDownFrames";
			this.numericUpDownFrames.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownFrames.TabIndex = 3;
			this.numericUpDownFrames.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
			// 
			// numericUpDownBitmapSize
			// 
			this.numericUpDownBitmapSize.Increment = new decimal(new int[] {
            32,
            0,
            0,
            0});
			this.numericUpDownBitmapSize.Location = new System.Drawing.Point(136, 12);
			this.numericUpDownBitmapSize.Maximum = new decimal(new int[] {
            1024,
            0,
            0,
            0});
			this.numericUpDownBitmapSize.Minimum = new decimal(new int[] {
            32,
            0,
            0,
            0});
			this.numericUpDownBitmapSize.Name = "numericUpDownBitmapSize";
			this.numericUpDownBitmapSize.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownBitmapSize.TabIndex = 1;
			this.numericUpDownBitmapSize.Value = new decimal(new int[] {
            64,
            0,
            0,
            0});
			// 
			// numericUpDownCount
			// 
			this.numericUpDownCount.Location = new System.Drawing.Point(283, 12);
			this.numericUpDownCount.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.numericUpDownCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.numericUpDownCount.Name = "numericUpDownCount";
			this.numericUpDownCount.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownCount.TabIndex = 7;
			this.numericUpDownCount.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			// 
			// numericUpDownThickness
			// 
			this.numericUpDownThickness.Location = new System.Drawing.Point(283, 64);
			this.numericUpDownThickness.Name = "numericUpDownThickness";
			this.numericUpDownThickness.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownThickness.TabIndex = 11;
			this.numericUpDownThickness.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// numericUpDownSize
			// 
			this.numericUpDownSize.DecimalPlaces = 1;
			this.numericUpDownSize.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.numericUpDownSize.Location = new System.Drawing.Point(283, 38);
			this.numericUpDownSize.Name = "numericUpDownSize";
			this.numericUpDownSize.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownSize.TabIndex = 9;
			this.numericUpDownSize.Value = new decimal(new int[] {
            15,
            0,
            0,
            65536});
			// 
			// numericUpDownTrail
			// 
			this.numericUpDownTrail.DecimalPlaces = 1;
			this.numericUpDownTrail.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			this.numericUpDownTrail.Location = new System.Drawing.Point(283, 90);
			this.numericUpDownTrail.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.numericUpDownTrail.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
			this.numericUpDownTrail.Name = "numericUpDownTrail";
			this.numericUpDownTrail.Size = new System.Drawing.Size(60, 20);
			this.numericUpDownTrail.TabIndex = 13;
			this.numericUpDownTrail.Value = new decimal(new int[] {
            15,
            0,
            0,
            65536});
			// 
			// labelCount
			// 
			this.labelCount.Location = new System.Drawing.Point(202, 14);
			this.labelCount.Name = "labelCount";
			this.labelCount.Size = new System.Drawing.Size(81, 16);
			this.labelCount.TabIndex = 6;
			this.labelCount.Text = "Particle &count:";
			this.labelCount.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelTrail
			// 
			this.labelTrail.Location = new System.Drawing.Point(202, 92);
			this.labelTrail.Name = "labelTrail";
			this.labelTrail.Size = new System.Drawing.Size(81, 16);
			this.labelTrail.TabIndex = 12;
			this.labelTrail.Text = "&Trail size:";
			this.labelTrail.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelSize
			// 
			this.labelSize.Location = new System.Drawing.Point(202, 40);
			this.labelSize.Name = "labelSize";
			this.labelSize.Size = new System.Drawing.Size(81, 16);
			this.labelSize.TabIndex = 8;
			this.labelSize.Text = "Particle size:";
			this.labelSize.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelCosY
			// 
			this.labelCosY.Location = new System.Drawing.Point(349, 92);
			this.labelCosY.Name = "labelCosY";
			this.labelCosY.Size = new System.Drawing.Size(97, 16);
			this.labelCosY.TabIndex = 20;
			this.labelCosY.Text = "Vertical cosine:";
			this.labelCosY.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelSinY
			// 
			this.labelSinY.Location = new System.Drawing.Point(349, 66);
			this.labelSinY.Name = "labelSinY";
			this.labelSinY.Size = new System.Drawing.Size(97, 16);
			this.labelSinY.TabIndex = 18;
			this.labelSinY.Text = "&Vertical sine:";
			this.labelSinY.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelCosX
			// 
			this.labelCosX.Location = new System.Drawing.Point(349, 40);
			this.labelCosX.Name = "labelCosX";
			this.labelCosX.Size = new System.Drawing.Size(97, 16);
			this.labelCosX.TabIndex = 16;
			this.labelCosX.Text = "Horizontal cosine:";
			this.labelCosX.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelSinX
			// 
			this.labelSinX.Location = new System.Drawing.Point(349, 14);
			this.labelSinX.Name = "labelSinX";
			this.labelSinX.Size = new System.Drawing.Size(97, 16);
			this.labelSinX.TabIndex = 14;
			this.labelSinX.Text = "&Horizontal sine:";
			this.labelSinX.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelSpeed
			// 
			this.labelSpeed.Location = new System.Drawing.Point(12, 92);
			this.labelSpeed.Name = "labelSpeed";
			this.labelSpeed.Size = new System.Drawing.Size(124, 16);
			this.labelSpeed.TabIndex = 4;
			this.labelSpeed.Text = "Frames per second:";
			this.labelSpeed.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelFrames
			// 
			this.labelFrames.Location = new System.Drawing.Point(12, 40);
			this.labelFrames.Name = "labelFrames";
			this.labelFrames.Size = new System.Drawing.Size(124, 16);
			this.labelFrames.TabIndex = 2;
			this.labelFrames.Text = "Total number of frames:";
			this.labelFrames.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelBitmapSize
			// 
			this.labelBitmapSize.Location = new System.Drawing.Point(12, 14);
			this.labelBitmapSize.Name = "labelBitmapSize";
			this.labelBitmapSize.Size = new System.Drawing.Size(124, 16);
			this.labelBitmapSize.TabIndex = 0;
			this.labelBitmapSize.Text = "Bitmap size:";
			this.labelBitmapSize.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// labelThickness
			// 
			this.labelThickness.Location = new System.Drawing.Point(12, 66);
			this.labelThickness.Name = "labelThickness";
			this.labelThickness.Size = new System.Drawing.Size(271, 16);
			this.labelThickness.TabIndex = 10;
			this.labelThickness.Text = "Particle thickness:";
			this.labelThickness.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// checkBoxBorder
			// 
			this.checkBoxBorder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.checkBoxBorder.Location = new System.Drawing.Point(566, 65);
			this.checkBoxBorder.Name = "checkBoxBorder";
			this.checkBoxBorder.Size = new System.Drawing.Size(96, 17);
			this.checkBoxBorder.TabIndex = 24;
			this.checkBoxBorder.Text = "Show border";
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.Filter = "Bulletmaker settings (*.xml)|*.xml|PNG image sequence (*.png)|*.png";
			this.saveFileDialog.Title = "Save as...";
			// 
			// openFileDialog
			// 
			this.openFileDialog.Filter = "Bulletmaker settings (*.xml)|*.xml";
			this.openFileDialog.Title = "Load...";
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 444);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(664, 22);
			this.statusBar.TabIndex = 1;
			this.statusBar.Text = "Ready";
			// 
			// colorDialog
			// 
			this.colorDialog.AnyColor = true;
			this.colorDialog.Color = System.Drawing.Color.White;
			this.colorDialog.FullOpen = true;
			// 
			// BulletmakerForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(664, 466);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.panelSettings);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(672, 300);
			this.Name = "BulletmakerForm";
			this.Text = "Glow Bulletmaker 0.1 alpha";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.BulletmakerForm_KeyDown);
			this.Resize += new System.EventHandler(this.BulletmakerForm_Resize);
			this.Load += new System.EventHandler(this.BulletmakerForm_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.BulletmakerForm_Paint);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSinX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCosX)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSinY)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCosY)).EndInit();
			this.panelSettings.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSpeed)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrames)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownBitmapSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownCount)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownThickness)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownSize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownTrail)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() {
			// STAThread above is needed because the common file and color dialogs are shown from
			// this thread.
			Application.EnableVisualStyles();
			Application.Run(new BulletmakerForm());
		}

		/// <summary>
		/// The designer sets the speed to 30 before the ValueChanged handler is attached, so the
		/// interval stays at 40 ms until it is synced here. The drawing area is also computed
		/// before the first paint.
		/// </summary>
		void BulletmakerForm_Load(object sender, EventArgs e) {
			BulletmakerForm_Resize(sender, e);
			numericUpDownSpeed_ValueChanged(sender, e);
		}

		void BulletmakerForm_Resize(object sender, EventArgs e) {
			// Example: with a 664x466 client area, a 122-pixel panel and the status bar at 444,
			// the area is (0,122) sized 664x322.
			screenRectangle = new Rectangle(panelSettings.Left, panelSettings.Bottom, panelSettings.Width, statusBar.Top - panelSettings.Bottom);
		}

		void BulletmakerForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			switch (e.KeyCode) {
				case Keys.F2:
					buttonSave_Click(sender, e);
					break;
				case Keys.F3:
					buttonLoad_Click(sender, e);
					break;
				default:
					// Other keys are left unhandled so they still reach the focused control, which
					// matters because KeyPreview routes every key here first.
					return;
			}
			e.Handled = true;
		}

		void BulletmakerForm_Paint(object sender, PaintEventArgs e) {
			PaintBullet(e.Graphics);
		}

		void timerRefresh_Tick(object sender, EventArgs e) {
			Invalidate();
		}

		void numericUpDownSpeed_ValueChanged(object sender, EventArgs e) {
			// Decimal division, then rounded: 30 fps gives 33.33, so 33 ms, and 60 fps gives 17
			// ms. The control's 1 to 60 range keeps the divisor non-zero.
			timerRefresh.Interval = (int)Math.Round(1000 / numericUpDownSpeed.Value);
		}

		void buttonColor_Click(object sender, EventArgs e) {
			colorDialog.ShowDialog();
		}

		void buttonLoad_Click(object sender, EventArgs e) {
			if (openFileDialog.ShowDialog() != DialogResult.OK) {
				return;
			}
			if (!LoadSettings(openFileDialog.FileName)) {
				MessageBox.Show("Not a valid settings file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			// The save dialog then defaults to the loaded file, even when loading failed.
			saveFileDialog.FileName = openFileDialog.FileName;
		}

		void buttonSave_Click(object sender, EventArgs e) {
			// Strips the extension so the dialog shows a bare name, and the extension for the
			// chosen filter is added after it closes, e.g. "bullet.xml" becomes "bullet".
			saveFileDialog.FileName = new Regex(@"\.[^.]*$", RegexOptions.IgnoreCase).Replace(saveFileDialog.FileName, string.Empty);
			if (saveFileDialog.ShowDialog() != DialogResult.OK) {
				return;
			}
			string[] filters = saveFileDialog.Filter.Split(@"|".ToCharArray());
			// The filter alternates description and pattern, and FilterIndex is 1-based. Index 2
			// gives (2-1)*2+1 = 3, which is "*.png"; Substring(2,3) then yields "png".
			int filterStartIndex = (saveFileDialog.FilterIndex - 1) * 2 + 1;
			if (filterStartIndex >= filters.Length) {
				MessageBox.Show("Invalid file format.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			string filterExtension = filters[filterStartIndex].Substring(2, 3).ToLower();
			switch (filterExtension) {
				case "png": {
					if (!saveFileDialog.FileName.ToLower().EndsWith(".png")) {
						saveFileDialog.FileName += ".png";
					}
					statusBar.Text = "Saving image sequence, please wait...";
					// Nothing is written here. The next paint sees -1, the one after draws frame 0
					// with a fresh seed, and each later tick saves one file until frameCount is
					// reached.
					currentFrameNumber = -1;
				}
				break;
				default: {
					if (!saveFileDialog.FileName.ToLower().EndsWith(".xml")) {
						saveFileDialog.FileName += ".xml";
					}
					SaveSettings(saveFileDialog.FileName);
					openFileDialog.FileName = saveFileDialog.FileName;
				}
				break;
			}
		}

		bool LoadSettings(string filename) {
			XmlDocument configurationDocument = new XmlDocument();
			// With no resolver, the document's external references, such as a DTD, are not
			// fetched.
			configurationDocument.XmlResolver = null;
			try {
				XmlNode node;
				configurationDocument.Load(filename);
				XmlNodeList windowSettings = configurationDocument.GetElementsByTagName("Window");
				if (windowSettings.Count > 0) {
					// Only the first Window element is used; a missing width or height attribute
					// throws and makes the load return false.
					Width = Convert.ToInt32(windowSettings[0].Attributes["width"].Value);
					Height = Convert.ToInt32(windowSettings[0].Attributes["height"].Value);
				}
				node = configurationDocument.SelectSingleNode("//Setting[@name='Color']/@value");
				if (node != null) {
					// Reads the hex written by SaveSettings: white is saved as FFFFFFFF, which
					// parses to -1 and converts back to opaque white.
					colorDialog.Color = Color.FromArgb(int.Parse(node.Value, NumberStyles.AllowHexSpecifier));
				}
				else {
					colorDialog.Color = Color.White;
				}
				foreach (Control control in panelSettings.Controls) {
					// Settings are matched by control name. Controls without a matching Setting
					// keep their current values.
					node = configurationDocument.SelectSingleNode("//Setting[@name='" + control.Name + "']/@value");
					if (node == null || node.NodeType != XmlNodeType.Attribute) {
						continue;
					}
					if (control is NumericUpDown) {
						(control as NumericUpDown).Value = Convert.ToDecimal(node.Value, format);
					}
					else if (control is ComboBox) {
						(control as ComboBox).SelectedIndex = Convert.ToInt32(node.Value, format);
					}
				}
			}
			catch {
				// Any parse error, or a value outside a control's Minimum or Maximum, ends up
				// here. Controls already updated in the loop keep their new values.
				return false;
			}
			return true;
		}
		
		void SaveSettings(string filename) {
			XmlDocument configurationDocument = new XmlDocument();
			XmlNode rootNode = configurationDocument.CreateElement("BulletmakerSettings");
			XmlNode node = configurationDocument.CreateElement("Window");
			XmlAttribute attrib = configurationDocument.CreateAttribute("width");
			attrib.Value = Width.ToString(format);
			node.Attributes.Append(attrib);
			attrib = configurationDocument.CreateAttribute("height");
			attrib.Value = Height.ToString(format);
			node.Attributes.Append(attrib);
			rootNode.AppendChild(node);
			node = configurationDocument.CreateElement("Setting");
			attrib = configurationDocument.CreateAttribute("name");
			attrib.Value = "Color";
			node.Attributes.Append(attrib);
			attrib = configurationDocument.CreateAttribute("value");
			attrib.Value = colorDialog.Color.ToArgb().ToString("X");
			node.Attributes.Append(attrib);
			rootNode.AppendChild(node);
			// Only ComboBox and NumericUpDown values are written, so the border checkbox and the
			// window size are the only other state; the checkbox is not saved.
			foreach (Control control in panelSettings.Controls) {
				string value;
				if (control is ComboBox) {
					value = (control as ComboBox).SelectedIndex.ToString(format);
				}
				else if (control is NumericUpDown) {
					value = (control as NumericUpDown).Value.ToString(format);
				}
				else continue;
				node = configurationDocument.CreateElement("Setting");
				attrib = configurationDocument.CreateAttribute("name");
				attrib.Value = control.Name;
				node.Attributes.Append(attrib);
				attrib = configurationDocument.CreateAttribute("value");
				attrib.Value = value;
				node.Attributes.Append(attrib);
				rootNode.AppendChild(node);
			}
			configurationDocument.AppendChild(rootNode);
			configurationDocument.Save(filename);
		}

		void PaintBullet(Graphics graphicsScreen) {
			int bitmapSize = (int)numericUpDownBitmapSize.Value;
			int frameCount = (int)numericUpDownFrames.Value;
			int particleCount = (int)numericUpDownCount.Value;
			double trailSize = (double)numericUpDownTrail.Value;
			float particleSize = (float)numericUpDownSize.Value;
			int thickness = (int)numericUpDownThickness.Value;

			double sin_x = (double)numericUpDownSinX.Value;
			double cos_x = (double)numericUpDownCosX.Value;
			double sin_y = (double)numericUpDownSinY.Value;
			double cos_y = (double)numericUpDownCosY.Value;

			// The pen alpha comes from the horizontal sine control, clamped at 0. That control's
			// range of -100 to 100 keeps the alpha at most 100.
			int alpha = (int)sin_x;
			if (alpha < 0) alpha = 0;

			Pen particlePen = new Pen(Color.FromArgb(alpha, Color.White), particleSize);
			Pen trailPen = new Pen(Color.FromArgb(alpha, Color.Black), (float)trailSize);
			Brush backgroundBrush = new SolidBrush(colorDialog.Color);

			// A new bitmap starts fully transparent, so without the border option only the drawn
			// lines cover the background.
			Image image = new Bitmap(bitmapSize, bitmapSize);
			Graphics graphics = Graphics.FromImage(image);
			if (checkBoxBorder.Checked) {
				graphics.Clear(Color.Black);
			}
			graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			// In C#, -1 % n is -1 for any n above 1. The -1 step after a save request therefore
			// skips the reseed, and frame 0 gets it. When idle, the counter starts at frameCount,
			// so the preview reseeds every frameCount paints.
			if (currentFrameNumber % frameCount == 0) {
				rand = new Random(0);
			}

			float x = bitmapSize * 0.5f;
			float y = x;
			for (int i = 0; i < particleCount; i++) {
				// Three values are drawn per particle and the generator carries on across frames,
				// so each frame of a loop shows a different layout until the next reseed.
				double angle = rand.NextDouble() * Math.PI * 2;
				double distance = rand.NextDouble() * bitmapSize * 0.5;
				// The cosine factor lies in -1..1, which can flip the point to the opposite side
				// and pulls most points toward the center.
				distance *= Math.Cos(rand.NextDouble() * Math.PI);
				float newX = (float)(bitmapSize / 2.0 + Math.Sin(angle) * distance);
				float newY = (float)(bitmapSize / 2.0 + Math.Cos(angle) * distance);
				// The semi-transparent trail is stroked thickness times, so each pass darkens it
				// further; with a thickness of 0 no trail is drawn.
				for (int j = 0; j < thickness; j++) {
					graphics.DrawLine(trailPen, x, y, newX, newY);
				}
				graphics.DrawLine(particlePen, x, y, newX, newY);
				// Each segment starts where the previous one ended, so the particles form one
				// connected path beginning at the center.
				x = newX;
				y = newY;
			}

			if (background != null) {
				graphicsScreen.DrawImageUnscaled(background, screenRectangle.X + (screenRectangle.Width - background.Width) / 2, screenRectangle.Y + (screenRectangle.Height - background.Height) / 2);
			}
			else if (checkBoxBorder.Checked) {
				// Clears the entire paint surface, not only the drawing area.
				graphicsScreen.Clear(Color.Gray);
			}
			else {
				graphicsScreen.FillRectangle(backgroundBrush, screenRectangle);
			}

			int newLeftPos = screenRectangle.X + (screenRectangle.Width - image.Width) / 2;
			int newTopPos = screenRectangle.Y + (screenRectangle.Height - image.Height) / 2;

			graphicsScreen.DrawImageUnscaled(image, newLeftPos, newTopPos);

			// Image sequence format output
			if (currentFrameNumber >= 0 && currentFrameNumber < frameCount) {
				// Replaces an existing _NNN before the extension, or inserts one there. Frame 0
				// turns "bullet.png" into "bullet_001.png", and frame 1 turns that into
				// "bullet_002.png".
				string frameFileName = new Regex(@"(?:_\d{3})?(?=\.[^.]*$)").Replace(saveFileDialog.FileName, string.Format("_{0:d3}", 1 + currentFrameNumber), 1);
				try {
					image.Save(frameFileName, ImageFormat.Png);
					statusBar.Text = string.Format("File \"{0}\" was saved successfully", new FileInfo(frameFileName).Name);
				}
				catch (Exception exception) {
					MessageBox.Show(exception.Message);
					// Setting the counter to int.MaxValue stops the sequence after the first
					// failed write; the code below then resets it to frameCount, which returns to
					// the looping preview.
					currentFrameNumber = int.MaxValue;
				}
			}
			particlePen.Dispose();
			trailPen.Dispose();
			backgroundBrush.Dispose();
			graphics.Dispose();
			image.Dispose();

			// During a save this advances to the next file. When the last frame is done the
			// counter reaches frameCount, and the preview keeps looping from there.
			if (currentFrameNumber < int.MaxValue) ++currentFrameNumber;
			else currentFrameNumber = frameCount;
		}
	}
}
