/*
 * Fetches glimpse data for the readers assigned in the app and spreads up to three results across
 * three parallel sets of bindable properties, prefixed F, S and T, which the page binds to. Each
 * time the page appears, CurrentPageOnAppearing shows a loading dialog and awaits BindGlimpseData.
 * It then derives NoReader from the three visibility flags before hiding the dialog.
 * BindGlimpseData filters App.BLEReaderDetails, calls IGlimpseManager and stores at most three
 * result entries in App.GlimpseReaderDetails. It then fills each slot with that entry's sorted
 * list, its peak user count and a formatted latest end time. FCommand opens a FitnessCenterPage
 * for whichever list is passed as the command parameter.
 */
using Acr.UserDialogs;
using Autofac;
using DRATETIX.Entities.Request;
using DRATETIX.Entities.Response;
using DRATETIX.Portable.Common;
using DRATETIX.Portable.Extensions;
using DRATETIX.Portable.Helpers;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    public class GlimpseViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved once in the constructor from the Autofac container and used only by
        /// BindGlimpseData.
        /// </summary>
        private readonly IGlimpseManager glimpseManager;
        /// <summary>
        /// Icon resource path for slot F; every filled slot gets the same embedded SVG path.
        /// </summary>
        private string fIcon;
        public string FIcon { get => fIcon; set => SetProperty(ref fIcon, value); }

        private string sIcon;
        public string SIcon { get => sIcon; set => SetProperty(ref sIcon, value); }

        private string tIcon;
        public string TIcon { get => tIcon; set => SetProperty(ref tIcon, value); }

        /// <summary>
        /// All three flags are cleared at the start of each connected load, and only slots that
        /// have a matching result entry are set back to true.
        /// </summary>
        private bool fGlimpseVisible;
        public bool FGlimpseVisible { get => fGlimpseVisible; set => SetProperty(ref fGlimpseVisible, value); }

        private bool sGlimpseVisible;
        public bool SGlimpseVisible { get => sGlimpseVisible; set => SetProperty(ref sGlimpseVisible, value); }

        private bool tGlimpseVisible;
        public bool TGlimpseVisible { get => tGlimpseVisible; set => SetProperty(ref tGlimpseVisible, value); }

        /// <summary>
        /// The slot's GlimpseInfo list, ordered by ascending EndTime before display; null when the
        /// slot has no result entry.
        /// </summary>
        private List<GlimpseInfo> fGlimpsedata;
        public List<GlimpseInfo> FGlimpsedata { get => fGlimpsedata; set => SetProperty(ref fGlimpsedata, value); }

        private List<GlimpseInfo> sGlimpsedata;
        public List<GlimpseInfo> SGlimpsedata { get => sGlimpsedata; set => SetProperty(ref sGlimpsedata, value); }

        private List<GlimpseInfo> tGlimpsedata;
        public List<GlimpseInfo> TGlimpsedata { get => tGlimpsedata; set => SetProperty(ref tGlimpsedata, value); }

        /// <summary>
        /// Largest UserCount found in the slot's list.
        /// </summary>
        private int fCount;
        public int FCount { get => fCount; set => SetProperty(ref fCount, value); }

        private int sCount;
        public int SCount { get => sCount; set => SetProperty(ref sCount, value); }

        private int tCount;
        public int TCount { get => tCount; set => SetProperty(ref tCount, value); }

        /// <summary>
        /// Text such as "Today at 11:00 AM", built from the latest EndTime converted to local time.
        /// </summary>
        private string strFTime;
        public string StrFTime { get => strFTime; set => SetProperty(ref strFTime, value); }

        private string strSTime;
        public string StrSTime { get => strSTime; set => SetProperty(ref strSTime, value); }

        private string strTTime;
        public string StrTTime { get => strTTime; set => SetProperty(ref strTTime, value); }

        /// <summary>
        /// Caption for the slot; every filled slot is given the same fixed caption.
        /// </summary>
        private string fText;
        public string FText { get => fText; set => SetProperty(ref fText, value); }

        private string sText;
        public string SText { get => sText; set => SetProperty(ref sText, value); }

        private string tText;
        public string TText { get => tText; set => SetProperty(ref tText, value); }

        /// <summary>
        /// True when no slot is visible after a load; only CurrentPageOnAppearing sets it.
        /// </summary>
        private bool noReader;
        public bool NoReader { get => noReader; set => SetProperty(ref noReader, value); }

        /// <summary>
        /// This is a fixed message, shown when NoReader is true.
        /// </summary>
        public string NoReaderText => ConstantMessages.NoGlimpseReader;

        public GlimpseViewModel(BaseContentPage page) : base(page)
        {
            Title = "Glimpse";
            // Resolving here means the container must already hold an IGlimpseManager registration
            // when the page is built.
            glimpseManager = App.ApplicationContainer.Resolve<IGlimpseManager>();
        }

        protected async override void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            base.CurrentPageOnAppearing(sender, eventArgs);
            UserDialogs.Instance.ShowLoading(ConstantMessages.Loading);
            // Awaited so that NoReader reads the flags this load just set. BindGlimpseData catches
            // its own exceptions, so HideLoading is still reached when the load fails.
            await BindGlimpseData();
            NoReader = !FGlimpseVisible && !SGlimpseVisible && !TGlimpseVisible;
            UserDialogs.Instance.HideLoading();
        }

        private async Task BindGlimpseData()
        {
            try
            {
                // When offline nothing is reset, so the flags and lists from the previous
                // appearance remain and NoReader is computed from them.
                if (await Utilities.IsConnected())
                {
                    List<int> readerIds = new List<int>();
                    // If App.BLEReaderDetails is null, eligibleIds is null and readerIds stays
                    // empty, yet the service is still called. A matching reader whose vObjectID
                    // has no value makes .Value throw, which ends in the catch block.
                    var eligibleIds = App.BLEReaderDetails?.Where(x => x.IsAssigned && Utilities.GlimpseReaderFlag(x)).Select(x => x.vObjectID.Value).ToList();
                    if (eligibleIds != null && eligibleIds.Count > 0)
                    {
                        readerIds.AddRange(eligibleIds);
                    }

                    var glimpseResponse = await glimpseManager.GlimpseData(readerIds, 120);
                    // Take(3) limits the entries to the three slots. A null at any step leaves
                    // App.GlimpseReaderDetails null, which fails the Count check below and leaves
                    // every slot hidden.
                    App.GlimpseReaderDetails = glimpseResponse?.Data?.GlimpseDataList?.Take(3).ToList();
                    FGlimpseVisible = SGlimpseVisible = TGlimpseVisible = false;
                    // Clearing first means a slot that a shorter result does not reach ends up
                    // hidden with no data.
                    FGlimpsedata = SGlimpsedata = TGlimpsedata = null;
                    if (App.GlimpseReaderDetails?.Count > 0)
                    {
                        // Entry 0 goes to slot F, entry 1 to S and entry 2 to T; each branch
                        // repeats the same per-slot steps.
                        if (App.GlimpseReaderDetails.Count == 1)
                        {
                            FGlimpsedata = App.GlimpseReaderDetails[0].GlimpseInfoList;
                            FGlimpseVisible = true;
                            if (FGlimpsedata != null && FGlimpsedata.Count > 0)
                            {
                                // The descending sort followed by Reverse leaves EndTime
                                // ascending, so LastOrDefault yields the latest. For example, end
                                // times 09:00, 11:00 and 10:00 become 11, 10, 09, then 09, 10, 11,
                                // and last is 11:00.
                                FGlimpsedata.Sort((x, y) => y.EndTime.CompareTo(x.EndTime));
                                FGlimpsedata.Reverse();
                                var last = FGlimpsedata.LastOrDefault();
                                // Picks the largest UserCount, so counts 4, 7 and 2 give 7. The
                                // list was checked to be non-empty, so FirstOrDefault returns an
                                // element here.
                                FCount = FGlimpsedata
                                    .OrderByDescending(a => a.UserCount)
                                    .ToList().FirstOrDefault().UserCount;
                                // "hh:mm tt" is a 12-hour clock followed by the current culture's
                                // AM/PM designator.
                                StrFTime = string.Format("Today at {0}", last.EndTime.ToLocalTime().ToString("hh:mm tt"));

                            }
                            FIcon = "DRATETIX.Portable.Images.ic_gym_blue.svg";
                            FText = "Fitness Center";
                        }
                        else if (App.GlimpseReaderDetails.Count == 2)
                        {
                            // Same steps as the single-entry branch, applied to slot F and then
                            // slot S.
                            FGlimpsedata = App.GlimpseReaderDetails[0].GlimpseInfoList;
                            FGlimpseVisible = true;
                            if (FGlimpsedata != null && FGlimpsedata.Count > 0)
                            {
                                FGlimpsedata.Sort((x, y) => y.EndTime.CompareTo(x.EndTime));
                                FGlimpsedata.Reverse();
                                var last = FGlimpsedata.LastOrDefault();
                                FCount = FGlimpsedata
                                    .OrderByDescending(a => a.UserCount)
                                    .ToList().FirstOrDefault().UserCount;
                                StrFTime = string.Format("Today at {0}", last.EndTime.ToLocalTime().ToString("hh:mm tt"));
                            }
                            FIcon = "DRATETIX.Portable.Images.ic_gym_blue.svg";
                            FText = "Fitness Center";

                            SGlimpsedata = App.GlimpseReaderDetails[1].GlimpseInfoList;
                            SGlimpseVisible = true;
                            if (SGlimpsedata != null && SGlimpsedata.Count > 0)
                            {
                                SGlimpsedata.Sort((x, y) => y.EndTime.CompareTo(x.EndTime));
                                SGlimpsedata.Reverse();
                                var last = SGlimpsedata.LastOrDefault();
                                SCount = SGlimpsedata
                                    .OrderByDescending(a => a.UserCount)
                                    .ToList().FirstOrDefault().UserCount;
                                StrSTime = string.Format("Today at {0}", last.EndTime.ToLocalTime().ToString("hh:mm tt"));
                            }
                            SIcon = "DRATETIX.Portable.Images.ic_gym_blue.svg";
                            SText = "Fitness Center";
                        }
                        else if (App.GlimpseReaderDetails.Count == 3)
                        {
                            // Same steps again, applied to slots F, S and T in turn.
                            FGlimpsedata = App.GlimpseReaderDetails[0].GlimpseInfoList;
                            FGlimpseVisible = true;
                            if (FGlimpsedata != null && FGlimpsedata.Count > 0)
                            {
                                FGlimpsedata.Sort((x, y) => y.EndTime.CompareTo(x.EndTime));
                                FGlimpsedata.Reverse();
                                var last = FGlimpsedata.LastOrDefault();
                                FCount = FGlimpsedata
                                    .OrderByDescending(a => a.UserCount)
                                    .ToList().FirstOrDefault().UserCount;
                                StrFTime = string.Format("Today at {0}", last.EndTime.ToLocalTime().ToString("hh:mm tt"));
                            }
                            FIcon = "DRATETIX.Portable.Images.ic_gym_blue.svg";
                            FText = "Fitness Center";

                            SGlimpsedata = App.GlimpseReaderDetails[1].GlimpseInfoList;
                            SGlimpseVisible = true;
                            if (SGlimpsedata != null && SGlimpsedata.Count > 0)
                            {
                                SGlimpsedata.Sort((x, y) => y.EndTime.CompareTo(x.EndTime));
                                SGlimpsedata.Reverse();
                                var last = SGlimpsedata.LastOrDefault();
                                SCount = SGlimpsedata
                                    .OrderByDescending(a => a.UserCount)
                                    .ToList().FirstOrDefault().UserCount;
                                StrSTime = string.Format("Today at {0}", last.EndTime.ToLocalTime().ToString("hh:mm tt"));
                            }
                            SIcon = "DRATETIX.Portable.Images.ic_gym_blue.svg";
                            SText = "Fitness Center";

                            TGlimpsedata = App.GlimpseReaderDetails[2].GlimpseInfoList;
                            TGlimpseVisible = true;
                            if (TGlimpsedata != null && TGlimpsedata.Count > 0)
                            {
                                TGlimpsedata.Sort((x, y) => y.EndTime.CompareTo(x.EndTime));
                                TGlimpsedata.Reverse();
                                var last = TGlimpsedata.LastOrDefault();
                                TCount = TGlimpsedata
                                    .OrderByDescending(a => a.UserCount)
                                    .ToList().FirstOrDefault().UserCount;
                                StrTTime = string.Format("Today at {0}", last.EndTime.ToLocalTime().ToString("hh:mm tt"));
                            }
                            TIcon = "DRATETIX.Portable.Images.ic_gym_blue.svg";
                            TText = "Fitness Center";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the appearing handler still hides the
                // loading dialog and sets NoReader.
                LogWriter.WriteLog(LogType.Error, "BindGlimpseData", "Error while binding the glimpse data", ex);
            }
        }

        /// <summary>
        /// Expression-bodied, so each read creates a new BlockingCommand. The parameter must be a
        /// List&lt;GlimpseInfo&gt;, such as one of the slot lists, or the cast throws.
        /// </summary>
        public ICommand FCommand => new BlockingCommand(this, async (glimpseData) =>
        {
            // Pushes onto the navigation stack of the application's main page rather than the page
            // this view model was built with.
            await Application.Current.MainPage.Navigation.PushAsync(new FitnessCenterPage((List<GlimpseInfo>)glimpseData));
        });
    }
}
