/*
 * Draws a row of text events along a time axis. Each point gets a full-height tick in the series
 * stroke colour with its metadata text beside it. If a point falls inside the space taken by the
 * previous label, it gets only a short bar instead. X values must be DateTime and Y values double,
 * and every metadata entry must be a StringPointMetadata stored at the same index as its point.
 */
using BrideBex.CaseViewerV2.Model;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SciChart.Drawing.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrideBex.CaseViewerV2.View.Charting
{
    /// <summary>
    /// Defines a RenderableSeries which has a custom Draw method. 
    /// </summary>
    public class StringGridSeries : CustomRenderableSeries
    {
        protected override void Draw(IRenderContext2D renderContext, IRenderPassData renderPassData)
        {
            base.Draw(renderContext, renderPassData);

            ICoordinateCalculator<double> xCalc = renderPassData.XCoordinateCalculator;
            ICoordinateCalculator<double> yCalc = renderPassData.YCoordinateCalculator;
            // Screen Y grows downward, so lower is the pixel for value 0, upper for value 1 and
            // mid for 0.2. HEIGHT spans 0 to 1, and BARHEIGHT spans the bottom fifth.
            double lower = yCalc.GetCoordinate(0);
            double mid = yCalc.GetCoordinate(.20);
            double upper = yCalc.GetCoordinate(1);
            double TABWIDTH = 75;
            double MERGEWIDTH = 2;
            double BARWIDTH = 1;
            double HEIGHT = lower - upper;
            double BARHEIGHT = lower - mid;

            IBrush2D brush;
            IBrush2D barBrush;


            brush = renderContext.CreateBrush(base.Stroke, 1, default(bool?));
            barBrush = renderContext.CreateBrush(Colors.DimGray, 1, default(bool?));
            // Short bars are DimGray only for a DimGray series. Any other stroke colour gets black
            // bars.
            if (base.Stroke != Colors.DimGray)
            {
                barBrush = renderContext.CreateBrush(Colors.Black, 1, default(bool?));
            }

            // The TextBlock is used only to measure each label's width before drawing.
            TextBlock t = new TextBlock();
            t.VerticalAlignment = VerticalAlignment.Center;
            t.HorizontalAlignment = HorizontalAlignment.Left;

            

            FontFamily fontFamily = new FontFamily("Segoe UI");

            double prevXPos = double.MinValue;
            double CurXWidth = 0;

            DataSeries<DateTime, double> series = (DataSeries<DateTime, double>)DataSeries;

            List<StringPointMetadata> metalist = Enumerable.ToList<StringPointMetadata>(Enumerable.Cast<StringPointMetadata>(DataSeries.Metadata));

            IPointSeries xyPointSeries = renderPassData.PointSeries;
            // j walks the render-pass points, which can be fewer than the data series points. A
            // data point is drawn only when the next render-pass index equals i.
            int j = 0;
            for (int i = 0; i < series.Count; i++)
            {
                
                double xPos = xCalc.GetCoordinate(series.XValues[i]);
                bool isDataPoint = j < xyPointSeries.Count && xyPointSeries.Indexes[j] == i;
                // A point gets a label only when it lies past the end of the previous label.
                // Example: a label at x=100 with text 40 pixels wide reserves max(42, 75)=75
                // pixels. A point at x=150 then gets a short bar, and a point at x=180 gets a new
                // label.
                bool dataPointVis = xPos > prevXPos + CurXWidth;
                
                if (isDataPoint)
                { 
                    if (dataPointVis)
                    {
                        // fine drow a box for transitions
                        Rect boxRect = new Rect(xPos, upper, MERGEWIDTH, HEIGHT);
                        renderContext.FillRectangle(brush, boxRect.BottomRight, boxRect.TopLeft);


                        // Text is trimmed and cut to 50 characters plus "..." so one long note
                        // cannot run across the row.
                        string inter = metalist[i].StringValue.Trim();
                        if (inter.Length > 50)
                        {
                            inter = inter.Substring(0, 50) + "...";
                        }
                        if (!String.IsNullOrWhiteSpace(inter))
                        {

                            t.Text = inter;
                            SciChart.Core.Extensions.ElementExtensions.MeasureArrange(t);
                            Rect textRect = new Rect(xPos + 3, upper, t.DesiredSize.Width + 2, HEIGHT);
                            renderContext.DrawText(textRect, Colors.DimGray, 12, inter, 
                                fontFamily, FontWeights.Normal, FontStyles.Normal);
                            CurXWidth = Math.Max(t.DesiredSize.Width + 2, TABWIDTH);
                            
                        }
                       
                    }
                    else
                    {
                        Rect boxRect = new Rect(xPos, mid, BARWIDTH, BARHEIGHT);
                        renderContext.FillRectangle(barBrush, boxRect.BottomRight, boxRect.TopLeft);
                    }

                    j++;
                }

                // Points outside the render pass still advance prevXPos and reserve a TABWIDTH
                // slot whenever they lie past the previous label.
                if (dataPointVis)
                {
                    prevXPos = xPos;
                    if (!isDataPoint)
                        CurXWidth = TABWIDTH;
                }
            }
        }
    }
}
