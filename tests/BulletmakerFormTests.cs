/*
 * xUnit tests that drive BulletmakerForm through reflection, reaching its private methods and
 * fields by name and finding its controls by name anywhere in its control tree. Each test gets a
 * fresh form and a random temporary folder, and Dispose removes both. Painting calls the private
 * PaintBullet on an offscreen bitmap the size of the client area, so pixels can be checked without
 * waiting for a real repaint. Parallel running is turned off for the whole assembly because one
 * test changes the process-wide current directory.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Glow {
	public class BulletmakerFormTests : IDisposable {
		BulletmakerForm form = new BulletmakerForm();
		string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		public BulletmakerFormTests() {
			Directory.CreateDirectory(folder);
		}

		public void Dispose() {
			form.Dispose();
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// The name must match a non-public instance method, and the arguments are passed to it in
		/// order.
		/// </summary>
		object Call(string name, params object[] args) {
			return typeof(BulletmakerForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
		}

		FieldInfo Field(string name) {
			return typeof(BulletmakerForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
		}

		/// <summary>
		/// Find searches nested controls too, and the first match is used, so a missing name throws
		/// IndexOutOfRangeException.
		/// </summary>
		T Control<T>(string name) where T : Control {
			return (T)form.Controls.Find(name, true)[0];
		}

		/// <summary>
		/// Each call runs PaintBullet exactly once, and the frame tests count on one call per
		/// frame.
		/// </summary>
		Bitmap Paint() {
			Bitmap screen = new Bitmap(form.ClientSize.Width, form.ClientSize.Height);
			using (Graphics graphics = Graphics.FromImage(screen)) {
				Call("PaintBullet", graphics);
			}
			return screen;
		}

		/// <summary>
		/// Comparing PNG bytes compares every pixel, which Bitmap equality would not do because it
		/// compares references.
		/// </summary>
		static byte[] Png(Bitmap bitmap) {
			using (MemoryStream stream = new MemoryStream()) {
				bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				return stream.ToArray();
			}
		}

		Rectangle Preview() {
			return (Rectangle)Field("screenRectangle").GetValue(form);
		}

		[Fact]
		public void StartBuildsTheWindowWithItsIcon() {
			Assert.Equal("Glow Bulletmaker 0.1 alpha", form.Text);
			Assert.NotNull(form.Icon);
		}

		[Fact]
		public void PreviewDrawsTheSpriteOnItsBackdropAndRepeatsEveryFrameCount() {
			form.Show();
			Rectangle preview = Preview();
			Point centre = new Point(preview.X + preview.Width / 2, preview.Y + preview.Height / 2);
			Bitmap screen = Paint();
			Assert.NotEqual(screen.GetPixel(preview.X + 1, preview.Y + 1), screen.GetPixel(centre.X, centre.Y));

			Control<CheckBox>("checkBoxBorder").Checked = true;
			Bitmap bordered = Paint();
			Assert.Equal(Color.Gray.ToArgb(), bordered.GetPixel(preview.X + 1, preview.Y + 1).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), bordered.GetPixel(centre.X - 31, centre.Y - 31).ToArgb());

			Control<CheckBox>("checkBoxBorder").Checked = false;
			Control<NumericUpDown>("numericUpDownFrames").Value = 2;
			// With two frames and the counter set to 2, three paints are expected to cycle, so the
			// first and third match and the second differs.
			Field("currentFrameNumber").SetValue(form, 2);
			Bitmap first = Paint(), second = Paint(), third = Paint();
			Assert.Equal(Png(first), Png(third));
			Assert.NotEqual(Png(first), Png(second));

			Control<NumericUpDown>("numericUpDownBitmapSize").Value = 1024;
			long memory = System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;
			using (Graphics graphics = Graphics.FromImage(first)) {
				for (int i = 0; i < 50; i++) {
					Call("PaintBullet", graphics);
				}
			}
			// Fifty paints at bitmap size 1024 must grow the working set by less than 100 << 20
			// bytes, which is 100 MiB.
			Assert.True(System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 - memory < 100 << 20);
		}

		[Fact]
		public void PreviewDrawsBackgroundPngFromTheWorkingFolder() {
			string workingFolder = Environment.CurrentDirectory;
			using (Bitmap background = new Bitmap(1000, 1000)) {
				using (Graphics graphics = Graphics.FromImage(background)) {
					graphics.Clear(Color.Red);
				}
				background.Save(Path.Combine(folder, "Background.png"));
			}
			// The form reads Background.png when it is constructed, so only construction runs in
			// the temp folder, and finally restores the directory even if construction throws.
			try {
				Environment.CurrentDirectory = folder;
				form.Dispose();
				form = new BulletmakerForm();
			}
			finally {
				Environment.CurrentDirectory = workingFolder;
			}
			form.Show();
			Rectangle preview = Preview();
			Assert.Equal(Color.Red.ToArgb(), Paint().GetPixel(preview.X + 1, preview.Y + 1).ToArgb());
		}

		[Fact]
		public void FramesPerSecondSetsTheRefreshTimer() {
			Control<NumericUpDown>("numericUpDownSpeed").Value = 20;
			// At 20 frames per second the interval is 1000 / 20 = 50 milliseconds.
			Assert.Equal(50, ((Timer)Field("timerRefresh").GetValue(form)).Interval);
		}

		[Fact]
		public void ColorFillsTheBackdrop() {
			form.Show();
			((ColorDialog)Field("colorDialog").GetValue(form)).Color = Color.Blue;
			Rectangle preview = Preview();
			Assert.Equal(Color.Blue.ToArgb(), Paint().GetPixel(preview.X + 1, preview.Y + 1).ToArgb());
		}

		[Fact]
		public void SettingsSaveAndLoadBackAndABadFileIsRefused() {
			ColorDialog colorDialog = (ColorDialog)Field("colorDialog").GetValue(form);
			NumericUpDown size = Control<NumericUpDown>("numericUpDownSize");
			string file = Path.Combine(folder, "settings.xml");
			// ARGB 255, 0, 0, 255 is the same colour as Color.Blue, so the ARGB check after
			// loading can match.
			colorDialog.Color = Color.FromArgb(255, 0, 0, 255);
			size.Value = 2.5m;
			Call("SaveSettings", file);

			colorDialog.Color = Color.Red;
			size.Value = 4;
			Assert.True((bool)Call("LoadSettings", file));
			Assert.Equal(2.5m, size.Value);
			Assert.Equal(Color.Blue.ToArgb(), colorDialog.Color.ToArgb());

			File.WriteAllText(file, "not xml");
			Assert.False((bool)Call("LoadSettings", file));
		}

		[Theory]
		[InlineData("name.png")]
		[InlineData("name_005.png")]
		public void PngExportWritesOneNumberedFilePerFrame(string name) {
			Control<NumericUpDown>("numericUpDownFrames").Value = 3;
			((SaveFileDialog)Field("saveFileDialog").GetValue(form)).FileName = Path.Combine(folder, name);
			// Starting the counter at -1 with three frames, four paints write frames 001 to 003
			// once each, and an existing _005 suffix is replaced rather than extended.
			Field("currentFrameNumber").SetValue(form, -1);
			for (int i = 0; i < 4; i++) {
				Paint();
			}
			string[] files = Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName);
			Array.Sort(files);
			Assert.Equal(new[] { "name_001.png", "name_002.png", "name_003.png" }, files);
			using (Image frame = Image.FromFile(Path.Combine(folder, "name_003.png"))) {
				Assert.Equal(64, frame.Width);
			}
		}
	}
}
