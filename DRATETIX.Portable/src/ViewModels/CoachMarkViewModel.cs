/*
 * Runs a seven-page onboarding tutorial and, when it is skipped, sends the signed-in user into the
 * app. Next and Back change Position, and its setter calls ManageArrow to update the arrows and
 * the button caption. Each time the page appears, LoadCommunityAndApartments refreshes the
 * community and apartment lists in App.appData unless App.CoachStatus is set. Skip either closes
 * the page or calls NavigateToHome, which opens a selection page or picks the only entry through
 * SetCommunity or SetApartment. Those write user, card and token data into the shared App.appData,
 * persist it, and open HomePage once reader authorization passes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Autofac;
using DRATETIX.Entities;
using DRATETIX.Entities.Request;
using DRATETIX.Portable.Extensions;
using DRATETIX.Portable.Helpers;
using static DRATETIX.Portable.Helpers.Utilities;
using DRATETIX.Portable.Interfaces;
using DRATETIX.Portable.Models;
using DRATETIX.Portable.Services.Contracts;
using DRATETIX.Portable.Views;
using Xamarin.Forms;

namespace DRATETIX.Portable.ViewModels
{
    /// <summary>
    /// Coach mark view model.
    /// </summary>
    public class CoachMarkViewModel : BaseViewModel
    {
        /// <summary>
        /// Carousel pages in display order; an item's index matches Position, so the seven entries
        /// added in the constructor cover positions 0 to 6.
        /// </summary>
        private ObservableCollection<CarouselModel> coachScreens;
        /// <summary>
        /// Community selection service, resolved once from the Autofac container; used to load the
        /// lists and to register an apartment.
        /// </summary>
        private readonly ICommunitySelectionManager _CommunityRequest;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DRATETIX.Portable.ViewModels.CoachMarkViewModel"/> class.
        /// </summary>
        /// <param name="page">Page.</param>
        public CoachMarkViewModel(BaseContentPage page) : base(page)
        {
            _CommunityRequest = App.ApplicationContainer.Resolve<ICommunitySelectionManager>();
            // Items are added in order, so screen_01.png sits at Position 0 and screen_07.png at
            // Position 6, the index ManageArrow treats as the last page.
            CoachScreens = new ObservableCollection<CarouselModel>();
            CoachScreens.Add(new CarouselModel("screen_01.png"));
            CoachScreens.Add(new CarouselModel("screen_02.png"));
            CoachScreens.Add(new CarouselModel("screen_03.png"));
            CoachScreens.Add(new CarouselModel("screen_04.png"));
            CoachScreens.Add(new CarouselModel("screen_05.png"));
            CoachScreens.Add(new CarouselModel("screen_06.png"));
            CoachScreens.Add(new CarouselModel("screen_07.png"));
            SkipClicked = new BlockingCommand(this, async () =>
            {
                // If appData or UserData is null, these lifted comparisons give false and the
                // check moves on to the lists; an ApartmentId or CommunityId above zero means a
                // selection already exists, so the page is simply popped.
                if (App.appData?.UserData?.ApartmentId > 0 || App.appData?.UserData?.CommunityId > 0)
                {
                    await Task.Delay(50);
                    await Application.Current.MainPage.Navigation.PopAsync();
                    return;
                }

                // If both lists are still null, for example because App.CoachStatus made the load
                // skip its request or the request failed, the command does nothing.
                if (App.appData?.CommunityList != null || App.appData?.ApartmentList != null)
                {
                    await NavigateToHome();
                }
            });
            NextClicked = new BlockingCommand(this, NextPage);
            BackClicked = new BlockingCommand(this, BackPage);
            // BackArrowVisible keeps its default of false, which matches the starting Position of
            // 0.
            NextArrowVisible = true;
            ConditionalBtnText = "Skip Tutorial";
            // Sets the navigation bar text colour to white on the current main page.
            Application.Current.MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
        }

        protected override async void CurrentPageOnAppearing(object sender, EventArgs eventArgs)
        {
            base.CurrentPageOnAppearing(sender, eventArgs);
            // Runs each time the page appears, so the lists are fetched again whenever the
            // tutorial is shown.
            await LoadCommunityAndApartments();
        }

        private async Task NavigateToHome()
        {
            try
            {

                UserDialogs.Instance.ShowLoading(string.Empty, MaskType.Black);
                App.NavPage.BarTextColor = Color.White;
                // Users of type A_Employee_User always go to CommunityAppartmentPage, whatever the
                // list sizes.
                if (App.appData.UserData.UserType == UserType.A_Employee_User)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new CommunityAppartmentPage());
                }
                else
                {
                    var isPropertyManager = false;
                    // Only Management_Company_User counts as a property manager;
                    // Community_Manager_User and every other type leave the flag false.
                    switch (App.appData.UserData.UserType)
                    {
                        case UserType.Community_Manager_User:
                            isPropertyManager = false;
                            break;
                        case UserType.Management_Company_User:
                            isPropertyManager = true;
                            break;
                    }

                    // A property manager with exactly one community, or any other user with
                    // exactly one apartment, is signed into it directly; zero or several entries
                    // open SelectCommunitiesPage with the flag. A null list throws here and ends
                    // in the catch block.
                    if (isPropertyManager && App.appData.CommunityList.Count == 1)
                    {
                        await SetCommunity();
                    }
                    else if (!isPropertyManager && App.appData.ApartmentList.Count == 1)
                    {
                        await SetApartment();
                    }
                    else
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new SelectCommunitiesPage(isPropertyManager));
                    }
                }
                // Runs after the push, or after SetCommunity or SetApartment returns, including
                // when they return early without navigating.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                // Any exception is swallowed once the loading dialog is hidden, so the user stays
                // on the tutorial.
                UserDialogs.Instance.HideLoading();
            }
        }

        private async Task SetCommunity()
        {
            // Takes the first community; NavigateToHome calls this only when the list holds
            // exactly one entry.
            var cLEntity = App.appData.CommunityList[0];
            var userInfo = App.appData.UserData;
            var pmDetails = App.appData.PropertyManagerDetails;
            // Without user data or property manager details nothing is changed and no page is
            // pushed.
            if (userInfo == null || pmDetails == null)
            {
                return;
            }
            userInfo.EnterpriseId = pmDetails.EnterpriseId;
            userInfo.ExternalNumber = pmDetails.ExternalNumber;
            userInfo.CommunityNumber = pmDetails.CommunityNumber;
            userInfo.CardId = pmDetails.CardId;
            userInfo.ProfileImageUrl = pmDetails.ProfileImageUrl;
            userInfo.CardHolderId = pmDetails.CardHolderId;
            userInfo.FirstName = pmDetails.FirstName;
            userInfo.LastName = pmDetails.LastName;
            userInfo.UserName = Convert.ToString(App.appData.UserData.FirstName) + " " +
                                                    App.appData.UserData.LastName;
            userInfo.CommunityId = cLEntity.CommunityID;
            userInfo.CommunityName = cLEntity.CommunityAddress;
            // This runs after the property manager's CommunityNumber was copied, so the community
            // entity's number is the one kept.
            userInfo.CommunityNumber = cLEntity.CommunityNumber;
            userInfo.IsPropertyManager = true;
            userInfo.UserAddress = cLEntity.CommunityAddress;
            App.appData.ServiceHistoryList = new List<RequestServiceEx>();
            App.appData.UserData = userInfo;
            App.appData.VirtualCard = pmDetails.VirtualCard;
            App.appData.IsCommuniytyOrApartmentRegistered = true;
            App.appData.SecurityToken = pmDetails.SecurityToken;
            // Persists the updated App.appData before the reader lists are reset.
            await StorageHelper.Write(App.appData, "");
            App.BLEReaderDetails = new List<BLEReaderDetails>();
            App.GlimpseReaderDetails = new List<Entities.Response.GlimpseData>();
            // Saves the now empty reader list under the "BLEReaderDetails" key.
            await StorageHelper.Write(App.BLEReaderDetails, "BLEReaderDetails");
            var communitySelectionManager = App.ApplicationContainer.Resolve<ICommunitySelectionManager>();
            // The list was just replaced with an empty one, so on this path the condition holds
            // and reader authorization is requested.
            if (App.BLEReaderDetails == null || !App.BLEReaderDetails.Any())
            {
                var readerDataResponse = await communitySelectionManager.GetAuthorizeReader();
                // An invalid token stops here without opening HomePage; the changes already
                // written stay in storage.
                if (GenericUtilities<Entities.Response.AuthorizeReaderResponse>.IsValidToken(readerDataResponse) == false)
                {
                    return;
                }
            }
            await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
        }

        private async Task SetApartment()
        {
            // Device details are read once, cached in App.appData and persisted, so later calls
            // reuse them.
            var deviceInfo = App.appData.DeviceInfo;
            if (deviceInfo == null)
            {
                deviceInfo = DependencyService.Get<IDeviceInfo>().GetDeviceInfo();
                App.appData.DeviceInfo = deviceInfo;
                await StorageHelper.Write(App.appData, "");
            }
            // Uses the first apartment; NavigateToHome calls this only when the list holds exactly
            // one entry.
            var selectedApartment = App.appData.ApartmentList[0];
            // The registration payload combines device details with the user's email, phone, type
            // and PIN; UserType and UserPIN are sent as strings.
            var request = new RegisterUserRequest
            {
                AppVersion = deviceInfo.AppVersion,
                DeviceBuildId = deviceInfo.DeviceOSVersion,
                DeviceManufacturer = deviceInfo.Manufacturer,
                DeviceModel = deviceInfo.Model,
                DeviceRegistrationID = App.appData.DeviceRegistrationId,
                DeviceOs = deviceInfo.DeviceOSVersion,
                IsAppStoreBuild = deviceInfo.IsPrductionBuild,
                EmailId = App.appData.UserData.Email,
                MobileNumber = App.appData.UserData.UserPhoneNo,
                UserType = App.appData.UserData.UserType.ToString(),
                NewPin = App.appData.UserData.UserPIN.ToString()
            };
            var apartmentModel = new RegisterNewApartmentRequest
            {
                ApartmentCardHolderId = selectedApartment.CardHolderId,
                UserDetails = request
            };
            // When App.CoachStatus is set, registration and the profile update are skipped, and
            // the method goes straight to reader authorization and HomePage using the data already
            // stored.
            if (!App.CoachStatus)
            {
                var (status, _, resp) = await _CommunityRequest.RegisterNewApartment(apartmentModel);
                // If the registration fails, nothing is stored and the user stays on the tutorial.
                if (!status || resp == null)
                {
                    return;
                }
                if (status && resp != null)
                {
                    var userInfo = App.appData.UserData;
                    var cHolder = resp.CardholderDetails;
                    var card = resp.CardDetails;
                    userInfo.EnterpriseId = cHolder.EnterpriseId;
                    userInfo.CommunityNumber = cHolder.CommunityNumber;
                    // CardDetails may be null; in that case the user's ExternalNumber and CardId
                    // keep their previous values.
                    if (card != null)
                    {
                        userInfo.ExternalNumber = resp.CardDetails.ExternalNumber;
                        userInfo.CardId = resp.CardDetails.CardId;
                    }
                    userInfo.ProfileImageUrl = cHolder.ProfileImageUrl;
                    userInfo.CardHolderId = cHolder.CardHolderId;
                    userInfo.FirstName = cHolder.FirstName;
                    userInfo.LastName = cHolder.LastName;
                    userInfo.UserName = Convert.ToString(userInfo.FirstName) + " " + userInfo.LastName;
                    // Community and apartment identity come from the selected list entry, not from
                    // the registration response.
                    userInfo.CommunityId = selectedApartment.CommunityId;
                    userInfo.CommunityName = selectedApartment.CommunityName;
                    userInfo.ApartmentId = selectedApartment.ApartmentId;
                    userInfo.ApartmentName = selectedApartment.ApartmentName;
                    userInfo.IsPropertyManager = false;
                    // For community "Elm" and apartment "4A" the address becomes "Elm(4A)".
                    userInfo.UserAddress = string.Format("{0}({1})", selectedApartment.CommunityName,
                        selectedApartment.ApartmentName);
                    userInfo.ResidentType = cHolder.ResidentType;
                    App.appData.DeviceOSVersion = deviceInfo.DeviceOSVersion;
                    App.appData.UserData = userInfo;
                    App.appData.VirtualCard = resp.VirtualCard;
                    App.appData.IsCommuniytyOrApartmentRegistered = true;
                    App.appData.SecurityToken = resp.SecurityToken;
                    // Creates the list of registered apartments on first use so the new entry can
                    // be appended.
                    if (App.appData.RegisterApartments == null)
                    {
                        App.appData.RegisterApartments = new List<RegisterApartments>();
                    }

                    var registerApartments = App.appData.RegisterApartments;
                    // Each successful registration appends a snapshot of cardholder, card, virtual
                    // card, location and token; a missing card is stored as an empty external
                    // number and card id 0. Registering the same apartment again adds a second
                    // entry.
                    var regAparments = new RegisterApartments
                    {
                        CardholderDetails = new CardholderDetails
                        {
                            EnterpriseId = cHolder.EnterpriseId,
                            CommunityNumber = cHolder.CommunityNumber,
                            ProfileImageUrl = cHolder.ProfileImageUrl,
                            CardHolderId = cHolder.CardHolderId,
                            FirstName = cHolder.FirstName,
                            LastName = cHolder.LastName,
                            ResidentType = cHolder.ResidentType
                        },
                        CardDetails = new CardDetails
                        {
                            ExternalNumber = card != null ? card.ExternalNumber : string.Empty,
                            CardId = card != null ? card.CardId : 0
                        },
                        VirtualCard = resp.VirtualCard,
                        CommunityId = selectedApartment.CommunityId,
                        CommunityName = selectedApartment.CommunityName,
                        ApartmentId = selectedApartment.ApartmentId,
                        ApartmentName = selectedApartment.ApartmentName,
                        SecurityToken = resp.SecurityToken
                    };
                    registerApartments.Add(regAparments);
                    App.appData.ServiceHistoryList = new List<RequestServiceEx>();
                    // Persists App.appData with the new registration, then resets and saves the
                    // reader lists in the same way SetCommunity does.
                    await StorageHelper.Write(App.appData, "");
                    App.BLEReaderDetails = new List<BLEReaderDetails>();
                    App.GlimpseReaderDetails = new List<Entities.Response.GlimpseData>();
                    await StorageHelper.Write(App.BLEReaderDetails, "BLEReaderDetails");
                }
            }
            var communitySelectionManager = App.ApplicationContainer.Resolve<ICommunitySelectionManager>();
            // After a registration the list is empty, so authorization is requested; with
            // App.CoachStatus set, an existing non-empty list skips the request.
            if (App.BLEReaderDetails == null || !App.BLEReaderDetails.Any())
            {
                var readerDataResponse = await communitySelectionManager.GetAuthorizeReader();
                // An invalid token returns without navigating.
                if (GenericUtilities<Entities.Response.AuthorizeReaderResponse>.IsValidToken(readerDataResponse) == false)
                {
                    return;
                }
            }
            await Application.Current.MainPage.Navigation.PushAsync(new HomePage());
        }

        private async Task LoadCommunityAndApartments()
        {
            UserDialogs.Instance.ShowLoading("Loading", MaskType.Black);
            // When App.CoachStatus is set no request is made and the lists in App.appData stay as
            // they were.
            if (!App.CoachStatus)
            {
                // Fetches both lists with the stored security token.
                var (status, _, resp) = await _CommunityRequest.GetCommunityAppartments(App.appData.SecurityToken);
                if (status && resp != null)
                {
                    // Both lists are replaced by the response's lists; a failed call or a null
                    // response leaves the previous lists in place.
                    App.appData.CommunityList = resp.CommunityList;
                    App.appData.ApartmentList = resp.ApartmentList;
                    var pmDetails = resp.PropertyManagerDetails;
                    if (resp.PropertyManagerDetails != null)
                    {
                        // Only six contact and identity fields are copied into the existing
                        // PropertyManagerDetails object; its other fields, such as the card and
                        // token data that SetCommunity reads, keep their stored values.
                        var appPmDetails = App.appData.PropertyManagerDetails;
                        appPmDetails.CardHolderId = pmDetails.CardHolderId;
                        appPmDetails.EmailId = pmDetails.EmailId;
                        appPmDetails.FirstName = pmDetails.FirstName;
                        appPmDetails.LastName = pmDetails.LastName;
                        appPmDetails.MobileNumber = pmDetails.MobileNumber;
                        appPmDetails.ProfileImageUrl = pmDetails.ProfileImageUrl;
                    }
                    await StorageHelper.Write(App.appData, "");
                }
            }
            // Runs whether or not a request was made.
            UserDialogs.Instance.HideLoading();
        }

        private ICommand skipClicked;

        /// <summary>
        /// Gets or sets the skip clicked.
        /// </summary>
        /// <value>The skip clicked.</value>
        public ICommand SkipClicked
        {
            get => skipClicked;
            protected set => skipClicked = value;
        }

        private ICommand nextClicked;

        /// <summary>
        /// Gets or sets the next clicked.
        /// </summary>
        /// <value>The next clicked.</value>
        public ICommand NextClicked
        {
            get => nextClicked;
            protected set => nextClicked = value;
        }

        private ICommand backClicked;

        /// <summary>
        /// Gets or sets the back clicked.
        /// </summary>
        /// <value>The back clicked.</value>
        public ICommand BackClicked
        {
            get => backClicked;
            protected set => backClicked = value;
        }

        /// <summary>
        /// Gets or sets the coach screens.
        /// </summary>
        /// <value>The coach screens.</value>
        public ObservableCollection<CarouselModel> CoachScreens
        {
            get => coachScreens;
            set
            {
                SetProperty(ref coachScreens, value, nameof(CoachScreens));
            }
        }

        private int position;

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>The position.</value>
        public int Position
        {
            get => position;
            set
            {
                SetProperty(ref position, value, nameof(Position));
                // Runs on every assignment, even when the value is unchanged, so the arrows and
                // caption always follow the current index.
                ManageArrow();
            }
        }

        private string conditionalBtnText;

        /// <summary>
        /// Gets or sets the conditional button text.
        /// </summary>
        /// <value>The conditional button text.</value>
        public string ConditionalBtnText
        {
            get => conditionalBtnText;
            set
            {
                SetProperty(ref conditionalBtnText, value, nameof(ConditionalBtnText));
            }
        }

        private bool backArrowVisible;

        /// <summary>
        /// Gets or sets the back arrow visible.
        /// </summary>
        /// <value>The back arrow visible.</value>
        public bool BackArrowVisible
        {
            get => backArrowVisible;
            set
            {
                SetProperty(ref backArrowVisible, value, nameof(BackArrowVisible));
            }
        }

        private bool nextArrowVisible;

        /// <summary>
        /// Gets or sets the next arrow visible.
        /// </summary>
        /// <value>The next arrow visible.</value>
        public bool NextArrowVisible
        {
            get => nextArrowVisible;
            set
            {
                SetProperty(ref nextArrowVisible, value, nameof(NextArrowVisible));
            }
        }

        private void ManageArrow()
        {
            try
            {
                // At index 0 or below only the forward arrow shows; the caption is left as it was.
                if (Position <= 0)
                {
                    BackArrowVisible = false;
                    NextArrowVisible = true;
                }
                else if (Position > 5)
                {
                    // Above 5, which with seven screens is the last page at 6, the forward arrow
                    // hides and the caption switches to the finish text; BackArrowVisible is not
                    // touched.
                    NextArrowVisible = false;
                    ConditionalBtnText = "Ok, Got It!";
                }
                else
                {
                    // Pages 1 to 5 show both arrows and restore the skip caption; for example,
                    // going back from 6 to 5 turns "Ok, Got It!" into "Skip Tutorial".
                    NextArrowVisible = true;
                    BackArrowVisible = true;
                    ConditionalBtnText = "Skip Tutorial";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Tutorial screen" + e);
            }
        }

        private void ButtonName()
        {
            // Sets the caption from Position alone: index 6 gives the finish text, and any other
            // index gives the skip text.
            if (Position == 6)
            {
                ConditionalBtnText = "Ok, Got It!";
            }
            else
            {
                ConditionalBtnText = "Skip Tutorial";
            }
        }

        private void NextPage()
        {
            // No upper bound is applied. The Position setter runs ManageArrow first, and the next
            // line then turns the back arrow on; from 5, Position becomes 6, the forward arrow
            // hides and the caption changes.
            Position = position + 1;
            BackArrowVisible = true;
        }

        private void BackPage()
        {
            // The setter's ManageArrow runs first, and the two lines below then replace the arrow
            // values it set; from 1, Position becomes 0, so the back arrow hides and the forward
            // arrow shows.
            Position = position - 1;
            NextArrowVisible = true;
            BackArrowVisible = false;
        }
    }
}
