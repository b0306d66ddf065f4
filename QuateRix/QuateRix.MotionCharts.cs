/*
 * Paints motion diagnostics for the most recent unit below the last row of the Props grid. The
 * picture has three two-axis dials, an optional histogram, a scrolling sample plot and two columns
 * of toggle buttons that mirror the motDraw flags. OnPaint takes the vector from the status packet
 * or the CAN state, replaces it with the motion state's vector when that packet was created later,
 * and then lays out rectangles measured in row heights. It hands each rectangle to DrawTwoAxes,
 * DrawHist or DrawMotSamples. mpy is rebuilt from motDraw on every paint before any sample is
 * drawn, because xclamp reads it for each point.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using Solvario;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using GMap.NET.WindowsForms.ToolTips;
using Level;

	public partial class QuateRix: FireForm, ILangAware, IMessageFilter {
		partial class Props: Grid {
			/// <summary>
			/// After the normal grid painting, draws the motion overlay. Nothing is drawn unless
			/// gendata or candata is set, and units with no ver or whose ptid is nonMot are
			/// skipped.
			/// </summary>
			protected override void OnPaint(PaintEventArgs pe) {
				base.OnPaint(pe);
				if (gendata || candata) {
					Unit unit = UNITS.Last;
					if (unit == null || unit.ver == null || unit.ver.ptid.nonMot) {
						return;
					}

					Level.Status.M3D m3d;

					Level.Status sta = unit.sta;
					Level.MotionState msta = unit.msta;
					// With fw510 status the vector comes from sta, otherwise from the CAN state.
					// In both branches msta.m3d wins only when its packet's Created time is later,
					// so the dials show the newest reading.
					if (sta != null && sta.fw510) {
						m3d = sta.m3d;
						if (msta != null && msta.Packet.Created > sta.Packet.Created) {
							m3d = msta.m3d;
						}
					} else {
						Level.CanState can = unit.can;
						// Without a CAN state there is no vector to show, so the overlay is
						// abandoned.
						if (can == null) {
							return;
						}

						m3d = can.m3d;
						if (msta != null && msta.Packet.Created > can.Packet.Created) {
							m3d = msta.m3d;
						}
					}

					Graphics gra = pe.Graphics;
					// All layout is anchored to the last grid row. rc is shifted one row height
					// right and two down, and rc2 keeps that row-sized rectangle for the sample
					// plot placed further down.
					Rectangle rc = RowRectInternal(Rows[ItemsCount - 1]);
					int h = rc.Height;
					rc.X += rc.Height;
					rc.Y += rc.Height * 2;
					Rectangle rc2 = rc;
					// Each dial is a square seven rows wide, and the three sit 4 px apart. For
					// example, with h = 20 each dial is 140 x 140 and the next starts 144 px to
					// the right.
					rc.Height = rc.Width = rc.Height * 7;

					DrawTwoAxes(m3d.mx, m3d.my, "x", "y", gra, rc);
					rc.X += rc.Width + 4;
					DrawTwoAxes(m3d.mz, m3d.my, "z", "y", gra, rc);
					rc.X += rc.Width + 4;
					DrawTwoAxes(m3d.mz, m3d.mx, "z", "x", gra, rc);

					// The plot needs candata, a motion state and at least one sample buffer. The
					// histogram, when present, sits right of the third dial at twice a dial's
					// width.
					if (candata && msta != null) {
						if (msta.sx != null || msta.bx != null) {
							if (msta.histG != null) {
								rc.X += rc.Width + 4;
								rc.Width *= 2;
								DrawHist(msta.histG, 12, "g", gra, rc);
							}

							// The plot starts eight rows below rc2, clearing the seven-row dials,
							// and is fifteen rows tall. Its width is 35 row heights plus 12, but
							// never below 132. With h = 20 that gives 300 x 712.
							rc2.Y += rc2.Height * 8;
							rc = rc2;
							rc.Height *= 15;
							rc.Width = Math.Max(132, rc2.Height * 5 * 7 + 12);

							SmoothingMode sm = gra.SmoothingMode;
							gra.SmoothingMode = SmoothingMode.AntiAlias;
							rc.Height--;
							Draw.RoundRect(gra, rc, Border.Solid, Color.Black, 3f, Color.White);
							rc.Inflate(-2, -2);

							// SampleIndex is where DrawMotSamples starts walking the ring buffers.
							// p is the zero line in the middle of the plot.
							sbyte i = msta.SampleIndex;
							int p = rc.Y + rc.Height / 2;
							gra.DrawLine(Pens.Silver, rc.X, p, rc.Right, p);
							// mpy is the product of the selected multipliers, for example 8 for M2
							// and M4 together or 128 for all three. It is reset to 1 first so
							// cleared flags stop scaling.
							mpy = 1;
							if ((motDraw & MotDraw.M2) != 0) {
								mpy *= 2;
							}
							if ((motDraw & MotDraw.M4) != 0) {
								mpy *= 4;
							}
							if ((motDraw & MotDraw.M16) != 0) {
								mpy *= 16;
							}

							// Guide lines are drawn at eighths of the height for BiggerSamples,
							// otherwise at 50/256 and 100/256 of the height on each side. With a
							// plot 296 px tall the second set lies 57 and 115 px from the midline.
							if (msta.BiggerSamples) {
								gra.DrawLine(Pens.Silver, rc.X, p + rc.Height / 8, rc.Right, p + rc.Height / 8);
								gra.DrawLine(Pens.Silver, rc.X, p - rc.Height / 8, rc.Right, p - rc.Height / 8);
								gra.DrawLine(Pens.Silver, rc.X, p + rc.Height * 2 / 8, rc.Right, p + rc.Height * 2 / 8);
								gra.DrawLine(Pens.Silver, rc.X, p - rc.Height * 2 / 8, rc.Right, p - rc.Height * 2 / 8);
								gra.DrawLine(Pens.Silver, rc.X, p + rc.Height * 3 / 8, rc.Right, p + rc.Height * 3 / 8);
								gra.DrawLine(Pens.Silver, rc.X, p - rc.Height * 3 / 8, rc.Right, p - rc.Height * 3 / 8);
							} else {
								gra.DrawLine(Pens.Silver, rc.X, p + rc.Height * 50 / 256, rc.Right, p + rc.Height * 50 / 256);
								gra.DrawLine(Pens.Silver, rc.X, p - rc.Height * 50 / 256, rc.Right, p - rc.Height * 50 / 256);
								gra.DrawLine(Pens.Silver, rc.X, p + rc.Height * 100 / 256, rc.Right, p + rc.Height * 100 / 256);
								gra.DrawLine(Pens.Silver, rc.X, p - rc.Height * 100 / 256, rc.Right, p - rc.Height * 100 / 256);
							}

							// Averaged traces exist only for BiggerSamples. Each enabled level 2,
							// 3 or 4 is drawn in half-transparent 2 px pens, and the level is
							// passed as the last argument.
							if (msta.BiggerSamples && (motDraw & MotDraw.AnyAvg) != 0) {
								if ((motDraw & MotDraw.Avg2) != 0) {
									if ((motDraw & MotDraw.G2) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Black), 2f)) {
											DrawMotSamples(msta.BiggerG, i, pen, gra, rc, msta.prec, 2);
										}
									}
									if ((motDraw & MotDraw.Z2) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Green), 2f)) {
											DrawMotSamples(msta.bz, i, pen, gra, rc, msta.prec, 2);
										}
									}
									if ((motDraw & MotDraw.Y2) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Blue), 2f)) {
											DrawMotSamples(msta.by, i, pen, gra, rc, msta.prec, 2);
										}
									}
									if ((motDraw & MotDraw.X2) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Red), 2f)) {
											DrawMotSamples(msta.bx, i, pen, gra, rc, msta.prec, 2);
										}
									}
                                }
								if ((motDraw & MotDraw.Avg3) != 0) {
									if ((motDraw & MotDraw.G3) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Black), 2f)) {
											DrawMotSamples(msta.BiggerG, i, pen, gra, rc, msta.prec, 3);
										}
									}
									if ((motDraw & MotDraw.Z3) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Green), 2f)) {
											DrawMotSamples(msta.bz, i, pen, gra, rc, msta.prec, 3);
										}
									}
									if ((motDraw & MotDraw.Y3) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Blue), 2f)) {
											DrawMotSamples(msta.by, i, pen, gra, rc, msta.prec, 3);
										}
									}
									if ((motDraw & MotDraw.X3) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Red), 2f)) {
											DrawMotSamples(msta.bx, i, pen, gra, rc, msta.prec, 3);
										}
									}
								}
								if ((motDraw & MotDraw.Avg4) != 0) {
									if ((motDraw & MotDraw.G4) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Black), 2f)) {
											DrawMotSamples(msta.BiggerG, i, pen, gra, rc, msta.prec, 4);
										}
									}
									if ((motDraw & MotDraw.Z4) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Green), 2f)) {
											DrawMotSamples(msta.bz, i, pen, gra, rc, msta.prec, 4);
										}
									}
									if ((motDraw & MotDraw.Y4) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Blue), 2f)) {
											DrawMotSamples(msta.by, i, pen, gra, rc, msta.prec, 4);
										}
									}
									if ((motDraw & MotDraw.X4) != 0) {
										using (var pen = new Pen(Color.FromArgb(128, Color.Red), 2f)) {
											DrawMotSamples(msta.bx, i, pen, gra, rc, msta.prec, 4);
										}
									}
								}
							}

							// The plain traces are drawn 3 px (g) or 2 px wide when no averaging
							// is selected, and 1 px over the averaged traces otherwise. They are
							// drawn in the order g, z, y, x, so x ends on top.
							if ((motDraw & MotDraw.XYZG) != 0) {
								if ((motDraw & MotDraw.G)!= 0) {
									using (var pen = new Pen(Color.Black, (motDraw & MotDraw.AnyAvg) == 0 ? 3f : 1f)) {
										if (msta.BiggerSamples) {
											DrawMotSamples(msta.BiggerG, i, pen, gra, rc, msta.prec, 0);
										} else {
											DrawMotSamples(msta.SamplesG, i, pen, gra, rc);
										}
									}
								}
								if ((motDraw & MotDraw.Z) != 0) {
									using (var pen = new Pen(Color.Green, (motDraw & MotDraw.AnyAvg) == 0 ? 2f : 1f)) {
										if (msta.BiggerSamples) {
											DrawMotSamples(msta.bz, i, pen, gra, rc, msta.prec, 0);
										} else {
											DrawMotSamples(msta.sz, i, pen, gra, rc);
										}
									}
								}
								if ((motDraw & MotDraw.Y) != 0) {
									using (var pen = new Pen(Color.Blue, (motDraw & MotDraw.AnyAvg) == 0 ? 2f : 1f)) {
										if (msta.BiggerSamples) {
											DrawMotSamples(msta.by, i, pen, gra, rc, msta.prec, 0);
										} else {
											DrawMotSamples(msta.sy, i, pen, gra, rc);
										}
									}
								}
								if ((motDraw & MotDraw.X) != 0) {
									using (var pen = new Pen(Color.Red, (motDraw & MotDraw.AnyAvg) == 0 ? 2f : 1f)) {
										if (msta.BiggerSamples) {
											DrawMotSamples(msta.bx, i, pen, gra, rc, msta.prec, 0);
										} else {
											DrawMotSamples(msta.sx, i, pen, gra, rc);
										}
									}
								}
							}

							// With BiggerSamples each selected axis gets its own FFT trace.
							// Otherwise only FftG is drawn in dim gray, whichever F flags are set.
							if ((motDraw & MotDraw.FXYZG) != 0) {
								if (msta.BiggerSamples) {
									if ((motDraw & MotDraw.FZ) != 0) {
										DrawMotSamples(msta.BigFftZ, Pens.Green, gra, rc, msta.prec);
									}
									if ((motDraw & MotDraw.FY) != 0) {
										DrawMotSamples(msta.BigFftY, Pens.Blue, gra, rc, msta.prec);
									}
									if ((motDraw & MotDraw.FX) != 0) {
										DrawMotSamples(msta.BigFftX, Pens.Red, gra, rc, msta.prec);
									}
									if ((motDraw & MotDraw.FG) != 0) {
										DrawMotSamples(msta.BigFftG, Pens.Black, gra, rc, msta.prec);
									}
								} else {
									DrawMotSamples(msta.FftG, Pens.DimGray, gra, rc);
								}
							}

							// The button column starts 6 px right of the plot. Each button is 2h
							// wide and h tall, and each lower one starts h + 2 further down. Every
							// button is drawn pressed exactly when its motDraw flag is set.
							Rectangle rcBut = new Rectangle(rc.X + rc.Width + 6, rc.Y, h*2, h);
							Rectangle rcSave = rcBut;

							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.X) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("x", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.Y) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("y", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.Z) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("z", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.G) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("g", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.X2) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("x2", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.Y2) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("y2", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.Z2) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("z2", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.G2) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("g2", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.FX) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("fx", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.FY) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("fy", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.FZ) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("fz", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.FG) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("fg", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);


							// The second column starts at the same top, shifted one button width
							// plus 6 px to the right.
							rcBut = rcSave;
							rcBut.X += h * 2 + 6;

							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.X3) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("x3", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.Y3) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("y3", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.Z3) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("z3", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.G3) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("g3", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.X4) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("x4", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.Y4) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("y4", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.Z4) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("z4", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.G4) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("g4", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.M2) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("2x", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.M4) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("4x", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);
							rcBut.Y += h + 2;
							ButtonRenderer.DrawButton(gra, rcBut, (motDraw & MotDraw.M16) == 0 ? PushButtonState.Normal : PushButtonState.Pressed);
							gra.DrawString("16x", Font, SystemBrushes.ControlText, rcBut, Solvario.Draw.sfCenter);

							// Restores the smoothing mode changed before the plot border. That
							// change happens only inside this branch, so this is the only place it
							// is undone.
							gra.SmoothingMode = sm;
						}
					}
				}
			}

			/// <summary>
			/// Draws a dial with a silver circle of radius 3/8 of the width. The value y moves the
			/// dot right and x moves it up, which matches the labels placed at the top (xname) and
			/// at the right (yname). A value of 50 reaches the circle, because 50 * 0.02 * r = r.
			/// </summary>
			private void DrawTwoAxes(int x, int y, string xname, string yname, Graphics gra, Rectangle rc) {
				SmoothingMode sm = gra.SmoothingMode;
				gra.SmoothingMode = SmoothingMode.AntiAlias;
				rc.Width--;
				rc.Height--;
				// An odd width makes cx fall on the exact middle pixel. An even height is handled
				// by moving the box down one pixel instead.
				if (rc.Width % 2 == 0) {
					rc.Width--;
				}
				if (rc.Height % 2 == 0) {
					rc.Y++;
				}
				Draw.RoundRect(gra, rc, Border.Solid, Color.Black, 3f, Color.White);

				int cx = rc.X + rc.Width / 2;
				int cy = rc.Y + rc.Height / 2;
				int r = rc.Width * 3 / 8;
				int rh = RowHeight;

				gra.DrawEllipse(Pens.Silver, cx - r, cy - r, r * 2, r * 2);

				// Caps the vector length at 60 and keeps its direction. For example, x = 80 and y
				// = 60 has length 100, so d = 0.6 and the values become 48 and 36, drawn at 1.2 r.
				if (x * x + y * y > 60 * 60) {
					double d = 60 / Math.Sqrt(x * x + y * y);
					x = (int)Math.Round(x * d);
					y = (int)Math.Round(y * d);
				}

				// For lengths above 2, a silver guide in the same direction is stretched to at
				// least length 50, so it reaches the circle. For example, x = 3 and y = 4 (length
				// 5) becomes 30 and 40.
				if (x * x + y * y > 2 * 2) {
					int xx = x, yy = y;
					if (xx * xx + yy * yy < 50 * 50) {
						double d = 50 / Math.Sqrt(xx * xx + yy * yy);
						xx = (int)Math.Round(xx * d);
						yy = (int)Math.Round(yy * d);
					}

					int bx = (int)Math.Round(cx + yy * 0.02 * r);
					int by = (int)Math.Round(cy - xx * 0.02 * r);

					gra.DrawLine(Pens.Silver, cx, cy, bx, by);
				}
				// The dot and the black line use the capped value, not the stretched guide.
				int x2 = (int)Math.Round(cx + y * 0.02 * r);
				int y2 = (int)Math.Round(cy - x * 0.02 * r);
				gra.FillRectangle(Brushes.Gray, x2 - 2, y2 - 2, 4, 4);
				gra.DrawLine(Pens.Black, cx, cy, x2, y2);
				gra.SmoothingMode = sm;

				DrawString(gra, xname, ValueFont, Color.Black, new Rectangle(cx - rh / 2, rc.Y, rh, rh), null, false, HorizontalAlignment.Center);
				DrawString(gra, yname, ValueFont, Color.Black, new Rectangle(rc.Right - rh, cy - rh / 2, rh, rh), null, false, HorizontalAlignment.Right);
			}

			/// <summary>
			/// Plots histogram bars scaled to the second-largest bin, so the top bin is cut off at
			/// the box height and the runner-up fills it. Orange and silver polylines show the same
			/// counts scaled to the largest bin at least 2 and at least 3 bins away from the peak.
			/// </summary>
			private void DrawHist(uint[] hist, int center, string name, Graphics gra, Rectangle rc) {
				uint max1 = 0, max2 = 0;
				uint t = 0;
				int m1 = -1, m2 = -1;

				// A single pass tracks the two largest bins. Because of >=, a later bin equal to
				// the peak takes m1. For example, {5, 9, 9} ends with m1 = 2, m2 = 1 and max1 =
				// max2 = 9.
				for (int i = 0; i < hist.Length; i++) {
					t += hist[i];
					if (hist[i] >= max2) {
						if (hist[i] < max1) {
							max2 = hist[i];
							m2 = i;
						} else {
							max2 = max1;
							max1 = hist[i];
							m2 = m1;
							m1 = i;
						}
					}
				}
				// An empty or all-zero histogram draws nothing. This also avoids dividing by t
				// below.
				if (max1 == 0) {
					return;
				}
				// With only one non-zero bin, max2 stays 0. Using max1 keeps the bar scale from
				// dividing by zero.
				if (max2 == 0) {
					max2 = max1;
				}

				uint max1n = 0, max2n = 0;
				for (int i = 0; i < hist.Length; i++) {
					if (Math.Abs(i - m1) >= 2 && hist[i] > max1n) {
						max1n = hist[i];
					}
				}

				for (int i = 0; i < hist.Length; i++) {
					if (Math.Abs(i - m1) >= 3 && hist[i] > max2n) {
						max2n = hist[i];
					}
				}

				SmoothingMode sm = gra.SmoothingMode;
				gra.SmoothingMode = SmoothingMode.AntiAlias;
				rc.Width--;
				rc.Height--;
				Draw.RoundRect(gra, rc, Border.Solid, Color.Black, 3f, Color.White);
				rc.Inflate(-2, -2);
				int width = rc.Width - 1;
				int height = rc.Height - 4 - RowHeight/2;
				Region re = gra.Clip;
				gra.SetClip(rc);
				for (int i = 0; i < hist.Length; i++) {
					// Bars are capped at rc.Height. Each bar is assigned integer x spans, so
					// together they cover the full width without gaps.
					int h = (int)Math.Min(rc.Height, height * hist[i] / max2);
					int x1 = width * i / hist.Length;
					int x2 = width * (i + 1) / hist.Length;
					int w = x2 - x1;
					if (h > 0) {
						// The peak bin is green when it is the center bin and blue otherwise. The
						// runner-up is red, and the remaining bins alternate gray and silver.
						gra.FillRectangle(i == m1 ? (i == center ? Brushes.Green : Brushes.Blue) : i == m2 ? Brushes.Red : (i & 1) == 0 ? Brushes.Gray : Brushes.Silver,
							rc.X + x1, rc.Bottom - h, w, h);
					}
					// Both ends of each segment move left by half a bar, so it joins the midpoints
					// of bins i-1 and i. Heights are capped at ten box heights, and the clip set
					// above trims anything beyond that.
					if (i != 0 && max1n != 0) {
						w /= 2;
						x1 -= w;
						x2 -= w;
						h = (int)Math.Min(rc.Height * 10, height * hist[i - 1] / max1n);
						int h2 = (int)Math.Min(rc.Height * 10, height * hist[i] / max1n);
						gra.DrawLine(Pens.Orange, rc.X + x1, rc.Bottom - h, rc.X + x2, rc.Bottom - h2);

						if (max2n != 0) {
							h = (int)Math.Min(rc.Height * 10, height * hist[i - 1] / max2n);
							h2 = (int)Math.Min(rc.Height * 10, height * hist[i] / max2n);
							gra.DrawLine(Pens.Silver, rc.X + x1, rc.Bottom - h, rc.X + x2, rc.Bottom - h2);
						}
					}
				}

				{
					// Marks the middle of the center bin, width * (2c + 1) / (2n). For 25 bins and
					// c = 12, that is width * 25 / 50, half the width.
					int x = rc.X + width * (center * 2 + 1) / (hist.Length * 2);

					gra.DrawLine(Pens.Black, x, rc.Y, x, rc.Bottom);
				}

				// Shows the share of counts outside the peak bin. For example, max1 = 900 and t =
				// 1000 prints 10.000%.
				DrawString(gra, Lang.lfmt("{0}: {1:P3}", name, 1-((double)max1/t)), ValueFont, Color.Black, new Rectangle(rc.X, rc.Y, rc.Width, RowHeight), null, false, HorizontalAlignment.Right);
				gra.SmoothingMode = sm;
				gra.Clip = re;
			}

			/// <summary>
			/// Scales by mpy, then clamps to the range ~max to max, where ~max = -max - 1. For max
			/// = 127 the range is -128..127. For example, 100 with mpy = 2 becomes 200 and is
			/// clamped to 127.
			/// </summary>
			private int xclamp(int v, int max) {
				v *= mpy;
				int min = ~max;
				if (v <= min) {
					return min;
				}
				if (v >= max) {
					return max;
				}
				return v;
			}

			/// <summary>
			/// Walks the ring buffer from index i toward lower indices, wrapping from 0 to the end,
			/// and stops when the walk returns to i. The first point sits at the left, and each
			/// following point is Width/127 further right, so 128 values span the width. A value v
			/// maps to (127 - v) * H / 255, so 127 lands at the top, -128 at the bottom and 0 near
			/// the middle.
			/// </summary>
			private void DrawMotSamples(sbyte[] x, int i, Pen pen, Graphics gra, Rectangle rc) {
				const int c = 255, c2 = c / 2;

				int py = (c2 - xclamp(x[i], c2)) * rc.Height / c;
				for (int k = 0, j = i; ; k++) {
					if (j == 0) {
						j = x.Length;
					}
					if (--j == i) {
						break;
					}
					int y = (c2 - xclamp(x[j], c2)) * rc.Height / c;
					gra.DrawLine(pen, rc.X + k * rc.Width / 127, rc.Y + py, rc.X + (k + 1) * rc.Width / 127, rc.Y + y);
					py = y;
				}
			}
		}
	}
