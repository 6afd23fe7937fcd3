/*
 * Draws the fitness center occupancy trend as an OxyPlot area chart from the GlimpseInfo list
 * given to the constructor. Each time the page appears, CreateAreaChart builds a new model. It
 * also fills the bound header values: the peak count, and the date and time of the last entry
 * converted to local time. Each point gets a white text label placed just above it. Any exception
 * is logged, and the partly built model is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Views;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Series;

namespace DRATETIX.Portable.ViewModels
{
    public class FitnessCenterViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing fields for the bound header values; the setters raise change notifications
        /// through SetProperty.
        /// </summary>
        int count;
        string strDate;
        string strTime;
        string lastUpdate;
        public FitnessCenterViewModel(BaseContentPage page, List<GlimpseInfo> glimpseData) : base(page)
        {
            Title = "Fitness Center";
            // The caller's list reference is kept and replaces the empty list from the field
            // initializer.
            GlimpseData = glimpseData;
            // Fixed label text "Last 2 hours trend".
            LastUpdate = string.Format("Last {0} hours trend", 2);
        }
        List<GlimpseInfo> GlimpseData = new List<GlimpseInfo>();
        public string FitnessIcon => "DRATETIX.Portable.Images.ic_gym.svg";
        public int Count { get { return count; } set { SetProperty(ref this.count, value); } }
        public string StrDate { get { return strDate; } set { SetProperty(ref this.strDate, value); } }
        public string StrTime { get { return strTime; } set { SetProperty(ref this.strTime, value); } }
        public string LastUpdate { get { return lastUpdate; } set { SetProperty(ref lastUpdate, value); } }
        OxyPlot.PlotModel chartModel;
        public PlotModel ChartModel
        {
            get
            {
                return chartModel;
            }
            set
            {
                SetProperty(ref chartModel, value);
            }
        }
        /// <summary>
        /// A new model is assigned on every appearing, so returning to the page redraws from the
        /// same stored data.
        /// </summary>
        protected override void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            base.CurrentPageOnAppearing(sender, eventArgs);
            ChartModel = CreateAreaChart();
        }

        public PlotModel CreateAreaChart()
        {
            var model = new PlotModel { PlotAreaBorderThickness = new OxyThickness(0), PlotAreaBorderColor = OxyColors.Transparent };
            try
            {
                var date = GlimpseData.FirstOrDefault().EndTime;
                date = date.AddMinutes(-1);
                date.ToLocalTime();
                // The header uses the last entry's EndTime in local time; for example, 14:30 local
                // gives "Last Updated 02:30 PM".
                date = GlimpseData.LastOrDefault().EndTime;
                date = date.ToLocalTime();
                // Peak is the largest UserCount: counts 3, 7 and 5 sort to 7, 5, 3, giving 7. A
                // null list throws here or earlier, and the catch returns a model with no axes.
                var peekCount =  GlimpseData.OrderByDescending(a => a.UserCount).ToList().FirstOrDefault().UserCount;
                StrDate = date.ToString("MMMM dd, yyyy");
                StrTime = $"Last Updated {date.ToString("hh:mm tt")}";
                Count = peekCount;

                // AppendLine puts the hour:minute and the AM/PM marker on separate lines of each
                // tick label.
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine("h:mm");
                stringBuilder.AppendLine("tt");

                var xaxis = new DateTimeAxis
                {
                    StringFormat = stringBuilder.ToString(),
                    IntervalLength = 15d,
                    IntervalType = DateTimeIntervalType.Hours,
                    MinorIntervalType = DateTimeIntervalType.Hours,
                    FontSize = 8,
                    TextColor = OxyColor.FromRgb(255, 255, 255),
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    MajorStep = 0.010416666666666666,
                    MinorTickSize = 0,
                    MajorTickSize = 0,
                    CalendarWeekRule = System.Globalization.CalendarWeekRule.FirstFourDayWeek,
                    FirstDayOfWeek = DayOfWeek.Monday,
                    EndPosition = 1,
                    StartPosition = 0,
                };


                // The range runs from 0 to peak + 1, for example 0 to 8 for a peak of 7, which
                // leaves room for the labels drawn above the points.
                var yaxis = new LinearAxis()
                {
                    IsZoomEnabled = false,
                    IsPanEnabled = false,
                    MinorTickSize = 0,
                    MajorTickSize = 0,
                    AxislineThickness = 1,
                    FontSize = .5,
                    IntervalLength = 25,
                    Minimum = 0,
                    Maximum = (peekCount + 1),
                };

                model.Axes.Add(yaxis);
                model.Axes.Add(xaxis);

                // The white line and fill use alpha 200, so the background shows through.
                var series = new AreaSeries
                {
                    LineJoin = LineJoin.Round,
                    MarkerSize = 1,
                    MarkerStroke = OxyColor.FromArgb(255, 255, 255, 255),
                    MarkerStrokeThickness = 2,
                    StrokeThickness = 2,
                    Color = OxyColor.FromArgb(200, 255, 255, 255),
                    FontSize = 2,
                    Fill = OxyColor.FromArgb(200, 255, 255, 255),
                    MarkerType=MarkerType.Circle,

                };
                if (GlimpseData != null && GlimpseData != null)
                {
                    foreach (var item in GlimpseData)
                    {
                        // X is the local EndTime converted to OxyPlot's double scale; Y is the
                        // user count.
                        series.Points.Add(new DataPoint(DateTimeAxis.ToDouble(item.EndTime.ToLocalTime()), Convert.ToDouble(item.UserCount)));

                        var text = new TextAnnotation
                        {
                            Text = item.UserCount.ToString(),
                            TextColor = OxyColor.FromRgb(255, 255, 255),
                            Stroke=OxyColors.Transparent,
                            StrokeThickness=0,
                            FontSize=10,
                            Font= "Roboto-Medium",
                            Layer=AnnotationLayer.AboveSeries
                        };
                        // The label sits 0.2 above its point, which stays under the peak + 1 axis
                        // maximum even for the highest value.
                        text.TextPosition = new DataPoint(DateTimeAxis.ToDouble(item.EndTime.ToLocalTime()), Convert.ToDouble(item.UserCount + .2));
                        model.Annotations.Add(text);
                    }

                }
                
                model.Series.Add(series);
            }
            catch (Exception ex)
            {
                // The model is returned with whatever axes and series were added before the
                // failure.
                LogWriter.WriteLog(LogType.Error, "CreateAreaChart", "Error while creating chart", ex);
            }
            return model;
        }
    }
}
