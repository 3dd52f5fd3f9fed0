/*
 * Draws a router crosspoint grid in three bitmap surfaces: a rotated target header strip, a source
 * label column and the crosspoint area. Clicks there become connect, disconnect and parameter
 * requests on the matrix's endpoint. Every cell is XpointSize pixels square, so scroll values are
 * item counts multiplied by 16 to get pixel offsets, and mouse positions are divided by 16 to get
 * indices. Mouse handlers only update shared index fields (hover, right-click selection,
 * shift-click ranges) and invalidate surfaces, and the three Paint handlers read those fields to
 * colour rows. Refresh events from the matrix are merged through a restartable timer, and
 * parameter submenus register this control as an update sink whose callback fills the open menu.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using EmberPlusView.Drawing;
using EmberPlusView.Extensions;
using EmberPlusView.Model;
using d = System.Drawing;
using id = Ember.Dtd.Glow;
using Label = EmberPlusView.Model.Label;
using Matrix = EmberPlusView.Model.Matrix;
using Signal = EmberPlusView.Model.Signal;
using Point = System.Windows.Point;
using Lanrotor.Common.Drawing;
using Lanrotor.Common.Gui.Wpf.Extensions;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers;

namespace EmberPlusView.Controls
{
	#region Matrix View

	public partial class MatrixView : UserControl, IParameterUpdateSink
	{
#region Creation

		/// <summary>
		/// Width and height in world pixels of one crosspoint cell, and of one header column or
		/// row; every index-to-pixel conversion in this class multiplies or divides by it.
		/// </summary>
		private const int XpointSize = 16;

		/// <summary>
		/// One-shot timer: View_Refresh restarts it, and its tick repaints all three surfaces and
		/// then stops it.
		/// </summary>
		private readonly DispatcherTimer _refreshTimer;
		/// <summary>
		/// Polls the system DPI every 250 ms so mouse positions can be scaled into the surfaces'
		/// pixel space.
		/// </summary>
		private readonly DispatcherTimer _dpiTimer;

		public MatrixView()
		{
			InitializeComponent();

			// Created disabled; it only runs after View_Refresh starts it and RefreshTimer_Tick
			// stops it again, so a burst of refresh events less than 100 ms apart gives one
			// repaint 100 ms after the last of them.
			_refreshTimer = new DispatcherTimer(
				TimeSpan.FromMilliseconds(100.0),
				DispatcherPriority.Normal,
				RefreshTimer_Tick,
				Dispatcher);
			_refreshTimer.IsEnabled = false;

			_dpiTimer = new DispatcherTimer(
				TimeSpan.FromMilliseconds(250.0),
				DispatcherPriority.Normal,
				(s, e) =>
				{
					// Reads the non-public static DpiX and Dpi properties of SystemParameters by
					// reflection; if either cannot be found the tick does nothing and the
					// multiplier keeps its last value, initially 1,1.
					PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
					PropertyInfo dpiProperty = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

					if (dpiXProperty == null || dpiProperty == null)
						return;

					// Dividing by 96 turns the DPI into a scale factor, e.g. 144 DPI gives 1.5;
					// OnMouseMove and MatrixSurface_MouseLeftButtonDown multiply mouse coordinates
					// by it.
					float dpiX = (int)dpiXProperty.GetValue(null, null) / 96.0f;
					float dpi = (int)dpiProperty.GetValue(null, null) / 96.0f;

					if (dpiX != _dpiMultiplier.X || dpi != _dpiMultiplier.Y)
					{
						_dpiMultiplier.X = dpiX;
						_dpiMultiplier.Y = dpi;
					}
				},
				Dispatcher);
			_dpiTimer.Start();
		}

		#endregion

#region Matrix Property

		internal Matrix Matrix
		{
			get { return (Matrix)GetValue(MatrixProperty); }
			set { SetValue(MatrixProperty, value); }
		}

		/// <summary>
		/// Binding or assigning Matrix runs the change callback, which hands the new value (null
		/// when it is not a Matrix) to SetMatrix, so event subscriptions and scroll ranges follow
		/// the property.
		/// </summary>
		public static readonly DependencyProperty MatrixProperty =
			DependencyProperty.Register(
				"Matrix",
				typeof(Matrix),
				typeof(MatrixView),
				new FrameworkPropertyMetadata(
					null,
					(obj, e) =>
					{
						MatrixView view = (MatrixView)obj;
						view.SetMatrix(e.NewValue as Matrix);
					}));

		#endregion

#region Overrides

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Only every fourth mouse move is processed. Each call increments the counter, the
			// first three return early (also skipping base.OnMouseMove), and the fourth resets it
			// to 0 after recomputing highlights, so the byte never grows past 4.
			_redrawHoldOff++;

			if (_redrawHoldOff < 4)
				return;

			base.OnMouseMove(e);

			// If the mouse is over one of the Xpoint signal label areas, highlight the Xpoint signal...
			Point point = e.GetPosition(matrixSurface);
			// The position is taken relative to matrixSurface even when the pointer is over a
			// header. The target strip shares the horizontal offset and the source column shares
			// the vertical one, so hovering a target header gives a valid target index with source
			// -1, and vice versa.
			point.X *= _dpiMultiplier.X;
			point.Y *= _dpiMultiplier.Y;

			if (point.X >= 0 && point.X < matrixSurface.ActualWidth * _dpiMultiplier.X)
			{
				// World X divided by 16 gives the column, e.g. world X 70 gives target index 4;
				// the index is not compared with TargetCount, so Paint and the click handlers
				// receive it as-is.
				int x = matrixSurface.ViewToWorldX((int)point.X);

				_hilightedTargetIndex = x / XpointSize;
			}
			else
			{
				_hilightedTargetIndex = -1;
			}

			if (point.Y >= 0 && point.Y < matrixSurface.ActualHeight * _dpiMultiplier.Y)
			{
				int y = matrixSurface.ViewToWorldY((int)point.Y);

				_hilightedSourceIndex = y / XpointSize;
			}
			else
			{
				_hilightedSourceIndex = -1;
			}

			// Only the header surfaces are invalidated because the crosspoint area draws no hover
			// state.
			targetsSurface.Invalidate();
			sourcesSurface.Invalidate();

			_redrawHoldOff = 0;
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			// Clearing both indices stops the header Paint handlers from drawing a hover highlight
			// after the pointer leaves.
			_hilightedTargetIndex = -1;
			_hilightedSourceIndex = -1;

			targetsSurface.Invalidate();
			sourcesSurface.Invalidate();
		}

		#endregion

#region Private Implementation

		/// <summary>
		/// Moves the Refresh subscription from the old matrix to the new one, so only the current
		/// matrix restarts the refresh timer, then resets the scroll ranges and repaints all three
		/// surfaces.
		/// </summary>
		private void SetMatrix(Matrix newMatrix)
		{
			if (_matrix != null)
			{
				_matrix.Refresh -= View_Refresh;
			}

			_matrix = newMatrix;

			if (_matrix != null)
			{
				_matrix.Refresh += View_Refresh;
				scrollX.Maximum = _matrix.TargetCount;	// ...note Maximum is number of items just now (not number of items - 1).
				scrollY.Maximum = _matrix.SourceCount;	// ...then can set ViewportSize to represent the number of items viewable at viewport size.
			}
			else
			{
				// With no matrix both scroll ranges collapse to zero.
				scrollX.Maximum = 0.0;
				scrollY.Maximum = 0.0;
			}

			targetsSurface.Invalidate();
			sourcesSurface.Invalidate();
			matrixSurface.Invalidate();
		}

		/// <summary>
		/// Size in items (targets by sources), or zero without a matrix;
		/// MatrixSurface_ViewportSizeChanged derives the scroll ranges from it.
		/// </summary>
		private IntegerSize GetMatrixDimensions()
		{
			return _matrix != null ? new IntegerSize(_matrix.TargetCount, _matrix.SourceCount) : IntegerSize.Zero;
		}

		/// <summary>
		/// Size in world pixels, e.g. 40 targets by 10 sources gives 640 by 160;
		/// MatrixSurface_Paint uses it to stop grid lines at the matrix edge.
		/// </summary>
		private IntegerSize GetMatrixPixelSize()
		{
			return _matrix != null ? new IntegerSize(_matrix.TargetCount * XpointSize, _matrix.SourceCount * XpointSize) : IntegerSize.Zero;
		}

		/// <summary>
		/// A new font is returned on each call, and the Paint handlers dispose it through using.
		/// </summary>
		private d.Font CreateSignalFont()
		{
			return new d.Font("Arial", 8.0f, d.FontStyle.Regular);
		}

		private string GetSignalLabel(Signal signal, bool isTarget)
		{
			// When no label is known, falls back to a T or S prefix and the number padded to four
			// digits, e.g. target 7 shows "T0007" and source 123 shows "S0123".
			return signal.Label != null ? signal.Label : (isTarget ? "T" + signal.Number.ToString("0000") : "S" + signal.Number.ToString("0000"));
		}

		private void GetLabels(Label label, int sourcesOrTargetsId)
		{
			// Requests child 1 (targets) or 2 (sources) of the label node with all fields; the ?.
			// means nothing is sent without a matrix.
			int[] path = label.BasePath.Append(sourcesOrTargetsId);

			_matrix?.Endpoint.RequestGetDirectory(path, id.DirFieldMask.All);
		}

		/// <summary>
		/// Gives null while nothing is right-clicked (-1); otherwise the index is passed to the
		/// matrix as-is.
		/// </summary>
		private Signal GetSelectedTarget()
		{
			return _selectedTargetIndex >= 0 ? _matrix.GetTargetByIndex(_selectedTargetIndex): null;
		}

		private Signal GetSelectedSource()
		{
			return _selectedSourceIndex >= 0 ? _matrix.GetSourceByIndex(_selectedSourceIndex) : null;
		}

		/// <summary>
		/// Wraps the RenderBitmap's own pixel memory (same stride and bits pointer) in a GDI+
		/// Bitmap, so text drawn through the returned Graphics lands directly in the surface
		/// bitmap. The optional clip limits drawing to the repaint area. The caller must dispose
		/// the context, which releases both objects.
		/// </summary>
		private static GraphicsContext AllocateGraphics(RenderBitmap bitmap, IntegerRect? clipRect = null)
		{
			Bitmap gdiBitmap = new Bitmap(bitmap.PixelWidth, bitmap.PixelHeight, bitmap.Stride, PixelFormat.Format32bppArgb, bitmap.Bits);
			Graphics graphics = Graphics.FromImage(gdiBitmap);

			if (clipRect != null)
				graphics.SetClip(new d.Rectangle(clipRect.Value.X, clipRect.Value.Y, clipRect.Value.Width, clipRect.Value.Height));

			return new GraphicsContext(graphics, gdiBitmap);
		}

		/// <summary>
		/// While the GDI+ bitmap is locked, copies Stride × Height bytes of its pixels into a
		/// managed array, unlocks it, and builds a RenderBitmap from that copy, so the result does
		/// not share memory with the source bitmap.
		/// </summary>
		private static RenderBitmap GetRenderBitmap(Bitmap gdiBitmap)
		{
			BitmapData bitmapData = gdiBitmap.LockBits(new d.Rectangle(0, 0, gdiBitmap.Width, gdiBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			byte[] bytes = new byte[bitmapData.Stride * bitmapData.Height];

			System.Runtime.InteropServices.Marshal.Copy(bitmapData.Scan0, bytes, 0, bytes.Length);
			gdiBitmap.UnlockBits(bitmapData);

			return RenderBitmap.Create(bytes, bitmapData.Width, bitmapData.Height);
		}

#endregion

#region Events

		/// <summary>
		/// Owns a Graphics and the Bitmap it draws into; Dispose releases the Graphics first, then
		/// the Bitmap, and nulls each so a second Dispose does nothing.
		/// </summary>
		private sealed class GraphicsContext : IDisposable
		{
			public GraphicsContext(Graphics graphics, Bitmap bitmap)
			{
				Graphics = graphics;
				_bitmap = bitmap;
			}

			public Graphics Graphics { get; private set; }

			public void Dispose()
			{
				if (Graphics != null)
				{
					Graphics.Dispose();
					Graphics = null;
				}

				if (_bitmap != null)
				{
					_bitmap.Dispose();
					_bitmap = null;
				}
			}

			private Bitmap _bitmap;
		}

		/// <summary>
		/// Stopping here makes the timer fire once per burst of refresh events rather than every
		/// 100 ms.
		/// </summary>
		private void RefreshTimer_Tick(object sender, EventArgs e)
		{
			matrixSurface.Invalidate();
			targetsSurface.Invalidate();
			sourcesSurface.Invalidate();
			_refreshTimer.Stop();
		}

		private void View_Refresh(object sender, EventArgs e)
		{
			// Stop then Start restarts the 100 ms interval, pushing the repaint later for as long
			// as events keep arriving.
			_refreshTimer.Stop();
			_refreshTimer.Start();
		}

		/// <summary>
		/// Placeholder shown in a parameter submenu until the first parameter arrives. It is a
		/// string array, not an ICollection of ParameterWrapper, so the notify callbacks replace it
		/// instead of adding to it.
		/// </summary>
		private static readonly string[] InitialParametersMenuItemSource = { "(None)..." };

		/// <summary>
		/// Menu header for one parameter reported under a parameter path; ToString supplies the
		/// "identifier: value" text the menu shows, and Path is where an edited value is sent.
		/// </summary>
		private sealed class ParameterWrapper
		{
			public ParameterWrapper(int[] path, id.Parameter parameter)
			{
				Path = path;
				Identifier = parameter.Identifier;
				Value = ValueConverters.Converter.Value(parameter.Value);
			}

			public int[] Path { get; }
			public string Identifier { get; }
			public Variant Value { get; }

			public override string ToString() => $"{Identifier}: {Value}";
		}

		/// <summary>
		/// Reacts only to items whose header is a ParameterWrapper, so clicking the placeholder
		/// does nothing; when the value dialog returns true, the edited value is sent to the
		/// parameter's path.
		/// </summary>
		private void HandleParameterMenuItemClick(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is MenuItem menuItem && _matrix != null)
			{
				if (menuItem.Header is ParameterWrapper param)
				{
					Variant value = param.Value;

					if (value != null)
					{
						var dialog = new Dialogs.ValueDialog
						{
							Owner = this.GetParentWindow(),
							Argument = new ArgumentItem(param.Identifier, value)
						};

						if (dialog.ShowDialog() == true)
						{
							_matrix.Endpoint.RequestSetParameter(param.Path, dialog.Argument.AsVariant());
						}
					}
				}
			}
		}

		/// <summary>
		/// Clearing all four range bounds on press, then invalidating the headers on release,
		/// removes the multi-selection highlight.
		/// </summary>
		private void selectionCancel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			_selectedTargetMultiStartIndex = -1;
			_selectedTargetMultiEndIndex = -1;
			_selectedSourceMultiStartIndex = -1;
			_selectedSourceMultiEndIndex = -1;
		}

		private void selectionCancel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			targetsSurface.Invalidate();
			sourcesSurface.Invalidate();
		}

		private void ScrollY_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// Scroll values are item counts, so value 10 becomes world offset 160; the crosspoint
			// area and the source column share this vertical offset, which keeps rows aligned.
			int worldY = (int)e.NewValue * XpointSize;

			matrixSurface.VerticalOffset = worldY;
			sourcesSurface.VerticalOffset = worldY;

			// The repaint goes through the refresh timer rather than happening at once.
			View_Refresh(this, new EventArgs());
		}

		private void ScrollX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			int worldX = (int)e.NewValue * XpointSize;

			// The target strip and crosspoint area share the horizontal offset the same way.
			matrixSurface.HorizontalOffset = worldX;
			targetsSurface.HorizontalOffset = worldX;

			View_Refresh(this, new EventArgs());
		}

		private void matrixView__PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Shift turns the wheel into horizontal scrolling. Each notch moves five items
			// whatever the size of Delta, and a zero Delta does nothing.
			if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
			{
				if (e.Delta < 0)
				{
					scrollX.Value += 5;
				}
				else if (e.Delta > 0)
				{
					scrollX.Value -= 5;
				}
			}
			else
			{
				if (e.Delta < 0)
				{
					scrollY.Value += 5;
				}
				else if (e.Delta > 0)
				{
					scrollY.Value -= 5;
				}
			}
		}

		/// <summary>
		/// True when either axis holds a range covering more than one index; a single clicked
		/// header sets start and end equal and does not count.
		/// </summary>
		private bool IsMultiSelection()
		{
			if (
				(_selectedTargetMultiStartIndex != -1 && _selectedTargetMultiEndIndex != -1 && _selectedTargetMultiStartIndex != _selectedTargetMultiEndIndex) ||
				(_selectedSourceMultiStartIndex != -1 && _selectedSourceMultiEndIndex != -1 && _selectedSourceMultiStartIndex != _selectedSourceMultiEndIndex))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Inclusive test on both axes; with unset bounds of -1, any index of 0 or more lies past
		/// the end and fails.
		/// </summary>
		private bool IsWithinSelection(int targetIndex, int sourceIndex)
		{
			if (
				(targetIndex < _selectedTargetMultiStartIndex || targetIndex > _selectedTargetMultiEndIndex) ||
				(sourceIndex < _selectedSourceMultiStartIndex || sourceIndex > _selectedSourceMultiEndIndex))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Paints the target header strip: one 16-pixel column per target with rotated label text.
		/// It walks every target but draws only columns that meet the clip rectangle.
		/// </summary>
		private void TargetsSurface_Paint(object sender, BitmapSurface.PaintRoutedEventArgs e)
		{
			if (_matrix == null)
				return;

			IntegerRect clipRect = e.ClipRect;
			RenderBitmap bitmap = e.Bitmap;
			using (GraphicsContext context = AllocateGraphics(e.Bitmap))
			using (StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault))
			using (d.Font font = CreateSignalFont())
			{
				d.Graphics graphics = context.Graphics;
				d.Brush textBrush;

				bitmap.FillRectangle(clipRect.Left, clipRect.Top, clipRect.Right, clipRect.Bottom, ItemBackgroundColor);

				stringFormat.Alignment = StringAlignment.Near;
				stringFormat.LineAlignment = StringAlignment.Center;

				// First column in view coordinates, shifted by the strip's horizontal offset; each
				// iteration moves it 16 pixels right.
				IntegerRect targetItemClientRect = targetsSurface.WorldToView(new IntegerRect(0, 0, XpointSize, bitmap.PixelHeight));
				d.Rectangle targetItemGDIRect = new d.Rectangle(targetItemClientRect.X, targetItemClientRect.Y, targetItemClientRect.Width, targetItemClientRect.Height);

				for (int i = 0; i < this._matrix.TargetCount; i++)
				{
					var target = this._matrix.GetTargetByIndex(i);

					if (targetItemClientRect.IntersectsWith(clipRect))
					{

						// A column inside the shift-click range gets the selected fill and white
						// text. A hovered or right-clicked column gets the highlighted-selected
						// fill with black text if it is also in the range, else the hilighted fill
						// with white text. An absent signal then turns the text light gray. Fills
						// stop one pixel short of the divider.
						if (_selectedTargetMultiStartIndex != -1 && _selectedTargetMultiEndIndex != -1 && i >= _selectedTargetMultiStartIndex && i <= _selectedTargetMultiEndIndex)
						{
							textBrush = d.Brushes.White;
							bitmap.FillRectangle(targetItemClientRect.X, targetItemClientRect.Y, targetItemClientRect.Right - 1, targetItemClientRect.Bottom, SelectedItemBackgroundColor);
						}
						else
						{
							textBrush = d.Brushes.Black;
						}

						if (i == _hilightedTargetIndex || i == _selectedTargetIndex)
						{
							if (_selectedTargetMultiStartIndex != -1 && _selectedTargetMultiEndIndex != -1 && i >= _selectedTargetMultiStartIndex && i <= _selectedTargetMultiEndIndex)
							{
								textBrush = d.Brushes.Black;
								bitmap.FillRectangle(targetItemClientRect.X, targetItemClientRect.Y, targetItemClientRect.Right - 1, targetItemClientRect.Bottom, HighlightedSelectedItemBackgroundColor);
							}
							else
							{
								textBrush = d.Brushes.White;
								bitmap.FillRectangle(targetItemClientRect.X, targetItemClientRect.Y, targetItemClientRect.Right - 1, targetItemClientRect.Bottom, HilightedItemBackgroundColor);
							}
						}

						if (target != null)
						{
							if (!target.IsPresent)
								textBrush = d.Brushes.LightGray;

							// With the 270° rotation a point (x, y) maps to device (y, −x). So x =
							// −PixelHeight lands on the bottom edge and Y spans device columns X+1
							// to X+17. Near alignment starts the label at the bottom, and it reads
							// upward.
							d.Rectangle textGDIRect = new d.Rectangle(-bitmap.PixelHeight, targetItemClientRect.X + 1, targetItemClientRect.Height, XpointSize);
							// The container keeps the rotation and rendering settings local to
							// this label; EndContainer restores the previous transform for the
							// next column.
							d.Drawing2D.GraphicsContainer container = graphics.BeginContainer();

							graphics.TextRenderingHint = d.Text.TextRenderingHint.SingleBitPerPixelGridFit;
							graphics.SmoothingMode = d.Drawing2D.SmoothingMode.None;

							graphics.RotateTransform(270.0f);
							graphics.DrawString(GetSignalLabel(target, true), font, textBrush, textGDIRect, stringFormat);
							graphics.EndContainer(container);
						}

						// Divider on the column's right edge.
						bitmap.DrawLine(targetItemClientRect.Right - 1, targetItemClientRect.Top, targetItemClientRect.Right - 1, targetItemClientRect.Bottom, LineColor);
					}

					targetItemClientRect.X += XpointSize;
					targetItemGDIRect.X += XpointSize;
				}
			}
		}

		/// <summary>
		/// Each time the menu opens, the parameter submenu is reset to its placeholder and enabled
		/// only when the matrix has a parameters base path.
		/// </summary>
		private void TargetsSurface_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			getTargetLabelsMenuItem.ItemsSource = _matrix?.Labels;
			targetParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;
			targetParametersMenuItem.IsEnabled = (_matrix != null && _matrix.ParametersBasePath != null);
		}

		/// <summary>
		/// Closing the menu ends the parameter subscription and drops the right-click selection so
		/// its highlight disappears.
		/// </summary>
		private void TargetsSurface_ContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
			_matrix?.UpdateDispatcher.UnregisterSink(this);
			_selectedTargetIndex = -1;
			targetsSurface.Invalidate();
		}

		/// <summary>
		/// Right-click selects whichever column OnMouseMove last marked as hovered.
		/// </summary>
		private void TargetsSurface_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			_selectedTargetIndex = _hilightedTargetIndex;
		}

		/// <summary>
		/// Shift-click extends the range: an index before the start moves the start, anything else
		/// moves the end. A plain click on another column collapses the range to that column, and
		/// clicking the start column again clears it. Example: click 3 gives 3..3, shift-click 7
		/// gives 3..7, shift-click 1 gives 1..7.
		/// </summary>
		private void TargetsSurface_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
			{
				if (_hilightedTargetIndex < _selectedTargetMultiStartIndex)
				{
					_selectedTargetMultiStartIndex = _hilightedTargetIndex;
				}
				else
				{
					_selectedTargetMultiEndIndex = _hilightedTargetIndex;
				}
			}
			else
			{
				if (_hilightedTargetIndex != _selectedTargetMultiStartIndex)
				{
					_selectedTargetMultiStartIndex = _hilightedTargetIndex;
					_selectedTargetMultiEndIndex = _hilightedTargetIndex;
				}
				else
				{
					_selectedTargetMultiStartIndex = -1;
					_selectedTargetMultiEndIndex = -1;
				}
			}
		}

		private void TargetsSurface_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			targetsSurface.Invalidate();
		}

		private void TargetLabelsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is MenuItem menuItem &&
				menuItem.Header is Label label)
			{
				// 1 picks the targets child of the label node; SourceLabelsMenuItem_Click passes
				// 2.
				GetLabels(label, 1);
			}
		}

		/// <summary>
		/// When the right-clicked column lies inside a multi-selection, every target in the range
		/// is sent an absolute connect with a null source list; otherwise only the right-clicked
		/// target is.
		/// </summary>
		private void DisconnectTargetMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (_selectedTargetIndex >= 0)
			{
				if ((IsMultiSelection()) && _selectedTargetIndex >= _selectedTargetMultiStartIndex && _selectedTargetIndex <= _selectedTargetMultiEndIndex)
				{
					for (int i = _selectedTargetMultiStartIndex; i < _selectedTargetMultiEndIndex + 1; i++)
					{
						Signal target = _matrix?.GetTargetByIndex(i);

						if (target != null)
						{

							_matrix.Endpoint.RequestConnect(
								_matrix.Path,
								target.Number,
								null,
								ConnectionOperationType.Absolute);
						}
					}
				}
				else
				{
					Signal target = _matrix?.GetTargetByIndex(_selectedTargetIndex);

					if (target != null)
					{
						_matrix.Endpoint.RequestConnect(
							_matrix.Path,
							target.Number,
							null,
							ConnectionOperationType.Absolute);
					}
				}
			}
		}

		/// <summary>
		/// Builds the path from the base path, 1 and the target number, then installs the fill
		/// callback. Next it registers this control as the sink for that path, and only then asks
		/// for the directory, so any notification finds the callback in place.
		/// </summary>
		private void TargetParametersMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			targetParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;

			if (_matrix != null)
			{
				var target = GetSelectedTarget();

				if (target != null)
				{
					var paramBasePath = _matrix.ParametersBasePath.Append(1, target.Number);

					// There is one callback field for all three submenus, and opening another
					// submenu replaces it. The first parameter swaps the placeholder for an
					// ObservableCollection, and each later one is appended.
					_notifyParameter = (notifyPath, glow) =>
					{
						var parameters = targetParametersMenuItem.ItemsSource as ICollection<ParameterWrapper>;
						if (parameters == null)
						{
							parameters = new ObservableCollection<ParameterWrapper>();
							targetParametersMenuItem.ItemsSource = parameters;
						}
						parameters.Add(new ParameterWrapper(notifyPath, glow));
					};

					_matrix.UpdateDispatcher.RegisterSink(paramBasePath, this);
					_matrix.Endpoint.RequestGetDirectory(paramBasePath, Lanrotor.Protocol.Drivers.EntityType.Node);
				}
			}
		}

		/// <summary>
		/// The dialog starts at 0. The entered number is used directly as the right-click target
		/// index and as the horizontal scroll value, which scrolls through ScrollX_ValueChanged.
		/// </summary>
		private void JumpToTargetMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new Dialogs.ValueDialog
			{
				Owner = this.GetParentWindow(),
				Argument = new ArgumentItem("Jump To", new Variant(0))
			};

			if (dialog.ShowDialog() == true)
			{
				Variant result = dialog.Argument.AsVariant();

				_selectedTargetIndex = result.AsInt32();
				scrollX.Value = _selectedTargetIndex;

				matrixSurface.Invalidate();
			}
		}

		/// <summary>
		/// Paints the source label column: one 16-pixel row per source, with right-aligned text and
		/// the same colour rules as the target strip.
		/// </summary>
		private void SourcesSurface_Paint(object sender, BitmapSurface.PaintRoutedEventArgs e)
		{
			if (_matrix == null)
				return;

			IntegerRect clipRect = e.ClipRect;
			RenderBitmap bitmap = e.Bitmap;
			using (GraphicsContext context = AllocateGraphics(bitmap))
			using (StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault))
			using (d.Font font = CreateSignalFont())
			{
				d.Graphics graphics = context.Graphics;
				d.Brush textBrush;

				stringFormat.Alignment = StringAlignment.Far;
				stringFormat.LineAlignment = StringAlignment.Center;

				bitmap.FillRectangle(clipRect.Left, clipRect.Top, clipRect.Right, clipRect.Bottom, ItemBackgroundColor);

				// The row rectangle spans the full bitmap width. Advancing both the view rectangle
				// and the GDI+ rectangle by 16 keeps the text box in step with the fills.
				IntegerRect sourceItemClientRect = sourcesSurface.WorldToView(new IntegerRect(0, 0, bitmap.PixelWidth, XpointSize));
				d.Rectangle sourceItemGDIRect = new d.Rectangle(sourceItemClientRect.X, sourceItemClientRect.Y, sourceItemClientRect.Width, sourceItemClientRect.Height);

				for (int i = 0; i < this._matrix.SourceCount; i++)
				{
					var source = this._matrix.GetSourceByIndex(i);

					if (sourceItemClientRect.IntersectsWith(clipRect))
					{
						graphics.TextRenderingHint = d.Text.TextRenderingHint.SingleBitPerPixelGridFit;

						if (_selectedSourceMultiStartIndex != -1 && _selectedSourceMultiEndIndex != -1 && i >= _selectedSourceMultiStartIndex && i <= _selectedSourceMultiEndIndex)
						{
							textBrush = d.Brushes.White;
							bitmap.FillRectangle(sourceItemClientRect.X, sourceItemClientRect.Y, sourceItemClientRect.Right - 1, sourceItemClientRect.Bottom, SelectedItemBackgroundColor);
						}
						else
						{
							textBrush = d.Brushes.Black;
						}

						if (i == _hilightedSourceIndex || i == _selectedSourceIndex)
						{
							if (_selectedSourceMultiStartIndex != -1 && _selectedSourceMultiEndIndex != -1 && i >= _selectedSourceMultiStartIndex && i <= _selectedSourceMultiEndIndex)
							{
								textBrush = d.Brushes.Black;
								bitmap.FillRectangle(sourceItemClientRect.X, sourceItemClientRect.Y, sourceItemClientRect.Right - 1, sourceItemClientRect.Bottom, HighlightedSelectedItemBackgroundColor);
							}
							else
							{
								textBrush = d.Brushes.White;
								bitmap.FillRectangle(sourceItemClientRect.X, sourceItemClientRect.Y, sourceItemClientRect.Right - 1, sourceItemClientRect.Bottom, HilightedItemBackgroundColor);
							}
						}

						if (source != null)
						{
							if (!source.IsPresent)
								textBrush = d.Brushes.LightGray;

							graphics.DrawString(GetSignalLabel(source, false), font, textBrush, sourceItemGDIRect, stringFormat);
						}

						// Divider along the row's bottom edge.
						bitmap.DrawLine(sourceItemClientRect.Left, sourceItemClientRect.Bottom - 1, sourceItemClientRect.Right, sourceItemClientRect.Bottom - 1, LineColor);
					}

					sourceItemClientRect.Y += XpointSize;
					sourceItemGDIRect.Y += XpointSize;
				}
			}
		}


		/// <summary>
		/// Same reset and enable rules as the target strip's menu.
		/// </summary>
		private void SourcesSurface_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			getSourceLabelsMenuItem.ItemsSource = _matrix?.Labels;
			sourceParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;

			sourceParametersMenuItem.IsEnabled = (_matrix != null && _matrix.ParametersBasePath != null);
		}

		private void SourcesSurface_ContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
			_matrix?.UpdateDispatcher.UnregisterSink(this);
			_selectedSourceIndex = -1;

			sourcesSurface.Invalidate();
		}

		private void SourcesSurface_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			_selectedSourceIndex = _hilightedSourceIndex;
		}

		/// <summary>
		/// Same range rules as TargetsSurface_PreviewMouseLeftButtonDown, applied to rows.
		/// </summary>
		private void SourcesSurface_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
			{
				if (_hilightedSourceIndex < _selectedSourceMultiStartIndex)
				{
					_selectedSourceMultiStartIndex = _hilightedSourceIndex;
				}
				else
				{
					_selectedSourceMultiEndIndex = _hilightedSourceIndex;
				}
			}
			else
			{
				if (_hilightedSourceIndex != _selectedSourceMultiStartIndex)
				{
					_selectedSourceMultiStartIndex = _hilightedSourceIndex;
					_selectedSourceMultiEndIndex = _hilightedSourceIndex;
				}
				else
				{
					_selectedSourceMultiStartIndex = -1;
					_selectedSourceMultiEndIndex = -1;
				}
			}
		}

		private void SourcesSurface_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			sourcesSurface.Invalidate();
		}

		private void SourceLabelsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is MenuItem menuItem &&
				menuItem.Header is Label label)
			{
				GetLabels(label, 2);
			}
		}

		/// <summary>
		/// The path uses 2 and the source number; otherwise this follows the target submenu.
		/// </summary>
		private void SourceParametersMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			sourceParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;

			if (_matrix != null)
			{
				var source = GetSelectedSource();

				if (source != null)
				{
					var paramBasePath = _matrix.ParametersBasePath.Append(2, source.Number);

					_notifyParameter = (notifyPath, glow) =>
					{
						var parameters = sourceParametersMenuItem.ItemsSource as ICollection<ParameterWrapper>;
						if (parameters == null)
						{
							parameters = new ObservableCollection<ParameterWrapper>();
							sourceParametersMenuItem.ItemsSource = parameters;
						}
						parameters.Add(new ParameterWrapper(notifyPath, glow));
					};

					_matrix.UpdateDispatcher.RegisterSink(paramBasePath, this);
					_matrix.Endpoint.RequestGetDirectory(paramBasePath, Lanrotor.Protocol.Drivers.EntityType.Node);
				}
			}
		}

		/// <summary>
		/// Same as JumpToTargetMenuItem_Click, applied to rows and the vertical scroll bar.
		/// </summary>
		private void JumpToSourceMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new Dialogs.ValueDialog
			{
				Owner = this.GetParentWindow(),
				Argument = new ArgumentItem("Jump To", new Variant(0))
			};

			if (dialog.ShowDialog() == true)
			{
				Variant result = dialog.Argument.AsVariant();

				_selectedSourceIndex = result.AsInt32();
				scrollY.Value = _selectedSourceIndex;

				matrixSurface.Invalidate();
			}
		}

		/// <summary>
		/// Paints only the visible window of crosspoints: the clip rectangle converted to world
		/// pixels gives the first column and row, and the last of each is clamped to the matrix
		/// size.
		/// </summary>
		private void MatrixSurface_Paint(object sender, BitmapSurface.PaintRoutedEventArgs e)
		{
			if (_matrix == null)
				return;

			IntegerRect clipRect = e.ClipRect;
			IntegerRect viewRect = matrixSurface.ViewToWorld(clipRect);
			RenderBitmap bitmap = e.Bitmap;

			// Example: world X 40 and clip width 100 give offsetX 2 and endX = min(TargetCount, 2
			// + 6 + 1 = 9); the + 1 covers a partly visible column.
			int offsetX = viewRect.X / XpointSize;
			int offsetY = viewRect.Y / XpointSize;
			int count;
			IntegerPoint sz;

			count = Math.Min(_matrix.TargetCount, offsetX + clipRect.Width / XpointSize + 1);

			int endX = count;

			count = Math.Min(_matrix.SourceCount, offsetY + clipRect.Height / XpointSize + 1);

			int endY = count;

			// The matrix pixel size in view coordinates, clamped to the bitmap and reduced by one,
			// marks where grid lines end so they don't run past the last column or row.
			sz = matrixSurface.WorldToView((IntegerPoint)GetMatrixPixelSize());
			sz.X = Math.Min(bitmap.PixelWidth, sz.X) - 1;
			sz.Y = Math.Min(bitmap.PixelHeight, sz.Y) - 1;

			using (GraphicsContext context = AllocateGraphics(e.Bitmap, e.ClipRect))
			{
				d.Graphics graphics = context.Graphics;
				ColorArgb connectedColor = ColorArgb.FromRgb(128);
				ColorArgb intersectingConnectedColor = ColorArgb.FromRgb(147, 188, 255);
				// View rectangle of the first visible cell; its X moves one column per iteration
				// of the first loop and its Y one row per iteration of the second.
				IntegerRect xpoint = matrixSurface.WorldToView(new IntegerRect(offsetX * XpointSize, offsetY * XpointSize, MatrixView.XpointSize, MatrixView.XpointSize));
				int outerX = xpoint.X;
				// Right edge of the first visible column, where its vertical divider is drawn.
				int innerX = matrixSurface.WorldToViewX((offsetX + 1) * MatrixView.XpointSize) - 1;

				for (int nextX = offsetX; nextX < endX; nextX++)
				{
					Signal target = _matrix.GetTargetByIndex(nextX);

					if (target != null)
					{
						// Source numbers the matrix cannot resolve are dropped; each remaining
						// source's Index gives its row.
						var connections = target.ConnectedSources
							.Select(number => new { number, source = _matrix.GetSourceByNumber(number) })
							.Where(a => a.source != null)
							.Select(a => a.source);

						foreach (Signal source in connections)
						{
							// The connected mark is a 12 × 12 square inset one pixel from the
							// cell's top-left corner, filled only if it touches the clip
							// rectangle.
							var xpointRect = new IntegerRect(
								xpoint.X + 1,
								matrixSurface.WorldToViewY(source.Index * MatrixView.XpointSize) + 1,
								xpoint.Width - 4,
								xpoint.Height - 4);

							if (clipRect.IntersectsWith(xpointRect))
								bitmap.FillRectangle(xpointRect, connectedColor);
						}
					}

					bitmap.DrawLine(innerX, 0, innerX, sz.Y, LineColor);

					innerX += XpointSize;
					xpoint.X += XpointSize;
				}

				// xpoint.Y starts at the first visible row, so each divider lies along that row's
				// bottom edge.
				for (int nextY = offsetY; nextY < endY; nextY++)
				{
					bitmap.DrawLine(0, xpoint.Bottom - 1, sz.X, xpoint.Bottom - 1, LineColor);

					xpoint.X = outerX;
					xpoint.Y += MatrixView.XpointSize;
				}
			}
		}

		/// <summary>
		/// Whole cells that fit become the scroll ViewportSize, and Maximum becomes the item count
		/// minus that. Example: 330 pixels across 100 targets gives 20 visible cells and a Maximum
		/// of 80.
		/// </summary>
		private void MatrixSurface_ViewportSizeChanged(object sender, RoutedPropertyChangedEventArgs<IntegerSize> e)
		{
			IntegerSize matrixSize = GetMatrixDimensions();

			int pixelsPerX = e.NewValue.Width / MatrixView.XpointSize;
			int pixelsPerY = e.NewValue.Height / MatrixView.XpointSize;

			scrollX.Maximum = matrixSize.Width - pixelsPerX;
			scrollY.Maximum = matrixSize.Height - pixelsPerY;

			scrollX.ViewportSize = pixelsPerX;
			scrollY.ViewportSize = pixelsPerY;
		}

		/// <summary>
		/// Converts the click to a crosspoint; if either index resolves to no signal, nothing
		/// happens.
		/// </summary>
		private void MatrixSurface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (_matrix == null)
				return;

			Point localPoint = e.GetPosition(matrixSurface);
			localPoint.X *= _dpiMultiplier.X;
			localPoint.Y *= _dpiMultiplier.Y;

			IntegerPoint worldPoint = matrixSurface.ViewToWorld((int)localPoint.X, (int)localPoint.Y);

			int targetIndex = worldPoint.X / MatrixView.XpointSize;
			Signal target = _matrix.GetTargetByIndex(targetIndex);

			if (target != null)
			{
				int sourceIndex = worldPoint.Y / MatrixView.XpointSize;
				Signal source = _matrix.GetSourceByIndex(sourceIndex);

				if (source != null)
				{
					// The multi-selection path runs only when the click lies inside both ranges;
					// any other click toggles the single crosspoint and clears the ranges.
					if (IsMultiSelection() && IsWithinSelection(targetIndex, sourceIndex))
					{
						// Multi select

						int targetSelectionCount = _selectedTargetMultiEndIndex - _selectedTargetMultiStartIndex + 1;
						int sourceSelectionCount = _selectedSourceMultiEndIndex - _selectedSourceMultiStartIndex + 1;
						int connectTargetIndex = targetIndex;
						int connectSourceIndex = sourceIndex;
						List<ConnectionOperation> connectionOps = new List<ConnectionOperation>();

						switch (_matrix.Type)
						{
							// N-to-N: every target in the range, starting at the clicked one and
							// wrapping back to the range start, gets one operation listing all
							// selected sources.
							case id.MatrixType.NToN:
								// E.g. 1 target to *

								for (int i = 0; i < targetSelectionCount; i++)
								{
									if (connectTargetIndex > _selectedTargetMultiEndIndex)
									{
										// Wrap around
										connectTargetIndex = _selectedTargetMultiStartIndex;
									}

									connectionOps.Add(new ConnectionOperation(
															connectTargetIndex,
															Enumerable.Range(_selectedSourceMultiStartIndex, sourceSelectionCount),
															ConnectionOperationType.Connect
														));

									connectTargetIndex++;
								}
								break;
							// One-to-one and one-to-N pair targets and sources diagonally from the
							// clicked cell, wrapping each axis on its own; the count is the target
							// range length. Example: targets 2..4, sources 5..7 and a click at (3,
							// 6) give (3, 6), (4, 7), (2, 5). Other matrix types produce no
							// operations.
							case id.MatrixType.OneToOne:
							case id.MatrixType.OneToN:

								for (int i = 0; i < targetSelectionCount; i++)
								{
									if (connectTargetIndex > _selectedTargetMultiEndIndex)
									{
										// Wrap around
										connectTargetIndex = _selectedTargetMultiStartIndex;
									}

									if (connectSourceIndex > _selectedSourceMultiEndIndex)
									{
										// Wrap around
										connectSourceIndex = _selectedSourceMultiStartIndex;
									}

									connectionOps.Add(new ConnectionOperation(
															connectTargetIndex,
															connectSourceIndex,
															ConnectionOperationType.Connect));

									connectTargetIndex++;
									connectSourceIndex++;
								}
								break;
							}

						int numberOfOps = connectionOps.Count;

						// Perform the operations
						for (int i = 0; i < numberOfOps; i++)
						{
							var targetOps = _matrix.GetTargetByIndex(connectionOps[i].Target);
							var sourcesCount = connectionOps[i].Sources.Count;

							for (int j = 0; j < sourcesCount; j++)
							{
								Signal sourceOps = _matrix.GetSourceByIndex(connectionOps[i].Sources[j]);

								if (targetOps != null && sourceOps != null)
								{
									// The Connect or Disconnect choice comes from the clicked
									// crosspoint, so every request in the batch has the same type;
									// one request is sent per target-source pair.
									ConnectionOperationType type = target.ConnectedSources.Contains(source.Number) ?
													ConnectionOperationType.Disconnect : ConnectionOperationType.Connect;

									_matrix.Endpoint.RequestConnect(
										_matrix.Path,
										targetOps.Number,
										new int[] { sourceOps.Number },
										type);
								}
							}
						}
					}
					else
					{
						// Single select
						ConnectionOperationType type = target.ConnectedSources.Contains(source.Number) ?
														ConnectionOperationType.Disconnect : ConnectionOperationType.Connect;

						// A connected pair is disconnected, otherwise it is connected.
						_matrix.Endpoint.RequestConnect(
							_matrix.Path,
							target.Number,
							new int[] { source.Number },
							type);

						_selectedTargetMultiStartIndex = -1;
						_selectedTargetMultiEndIndex = -1;
						_selectedSourceMultiStartIndex = -1;
						_selectedSourceMultiEndIndex = -1;
					}
				}
			}
		}

		/// <summary>
		/// Repaints the headers after a click so range changes show.
		/// </summary>
		private void MatrixSurface_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			targetsSurface.Invalidate();
			sourcesSurface.Invalidate();
		}

		/// <summary>
		/// Right-click remembers both hovered indices for the crosspoint parameter submenu.
		/// </summary>
		private void MatrixSurface_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			_selectedTargetIndex = _hilightedTargetIndex;
			_selectedSourceIndex = _hilightedSourceIndex;
		}

		private void MatrixSurface_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			xpointParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;
			xpointParametersMenuItem.IsEnabled = (_matrix != null && _matrix.ParametersBasePath != null);
		}

		private void MatrixSurface_ContextMenuClosing(object sender, ContextMenuEventArgs e)
		{
			_matrix?.UpdateDispatcher.UnregisterSink(this);
			_selectedSourceIndex = -1;
			_selectedTargetIndex = -1;
			sourcesSurface.Invalidate();
			targetsSurface.Invalidate();
		}

		/// <summary>
		/// The path uses 3, the target number and the source number, so both a right-clicked target
		/// and source are needed.
		/// </summary>
		private void XpointParametersMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			xpointParametersMenuItem.ItemsSource = InitialParametersMenuItemSource;

			if (_matrix != null)
			{
				var target = GetSelectedTarget();
				var source = GetSelectedSource();

				if (target != null && source != null)
				{
					var paramBasePath = _matrix.ParametersBasePath.Append(3, target.Number, source.Number);

					_notifyParameter = (notifyPath, glow) =>
					{
						var parameters = xpointParametersMenuItem.ItemsSource as ICollection<ParameterWrapper>;
						if (parameters == null)
						{
							parameters = new ObservableCollection<ParameterWrapper>();
							xpointParametersMenuItem.ItemsSource = parameters;
						}
						parameters.Add(new ParameterWrapper(notifyPath, glow));
					};

					_matrix.UpdateDispatcher.RegisterSink(paramBasePath, this);
					_matrix.Endpoint.RequestGetDirectory(paramBasePath, Lanrotor.Protocol.Drivers.EntityType.Node);
				}
			}
		}

		/// <summary>
		/// Forwards to the callback installed by the last opened submenu; with none installed, the
		/// notification is ignored.
		/// </summary>
		void IParameterUpdateSink.NotifyParameter(int[] path, id.Parameter glow)
		{
			_notifyParameter?.Invoke(path, glow);
		}

			#endregion

			#region Private State

		private readonly ColorArgb ItemBackgroundColor = ColorArgb.FromArgb(0xc0, 0xffffff);
		private readonly ColorArgb LineColor = ColorArgb.FromArgb(0x20, 0x000000);
		private readonly ColorArgb HilightedItemBackgroundColor = ColorArgb.FromRgb(0x00, 0x00, 0x00);
		private readonly ColorArgb SelectedItemBackgroundColor = ColorArgb.FromRgb(0x00, 0x78, 0xd7);
		private readonly ColorArgb HighlightedSelectedItemBackgroundColor = ColorArgb.FromRgb(0xff, 0x87, 0x28);
		/// <summary>
		/// Scale from WPF mouse coordinates to surface pixels, written by the DPI timer.
		/// </summary>
		private Point _dpiMultiplier = new Point(1.0f, 1.0f);
		/// <summary>
		/// Hovered indices, -1 for none, set by OnMouseMove and cleared by OnMouseLeave.
		/// </summary>
		private int _hilightedTargetIndex = -1;
		private int _hilightedSourceIndex = -1;

		/// <summary>
		/// Right-clicked indices, -1 for none, cleared when a context menu closes.
		/// </summary>
		private int _selectedTargetIndex = -1;
		private int _selectedSourceIndex = -1;

		/// <summary>
		/// Inclusive shift-click ranges, -1 when unset; painting treats a range as present only
		/// when both bounds are set.
		/// </summary>
		private int _selectedTargetMultiStartIndex = -1;
		private int _selectedTargetMultiEndIndex = -1;
		private int _selectedSourceMultiStartIndex = -1;
		private int _selectedSourceMultiEndIndex = -1;

		/// <summary>
		/// Counts mouse moves so OnMouseMove handles only every fourth one.
		/// </summary>
		private byte _redrawHoldOff = 0;

		/// <summary>
		/// Fills the open parameter submenu; replaced each time a submenu opens.
		/// </summary>
		private Action<int[], id.Parameter> _notifyParameter;
		private Matrix _matrix;

		#endregion

	}

	#endregion
}
