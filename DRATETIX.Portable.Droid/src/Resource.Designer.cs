#pragma warning disable 1591

namespace DRATETIX.Portable.Droid {
	
	
	/// <summary>
	///  Base class for resources.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {

		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int Tabbar = 2130903040;
			
			// aapt resource value: 0x7f030002
			public const int Toolbar = 2130903042;
			
			// aapt resource value: 0x7f030001
			public const int TextBox = 2130903041;
			
			// aapt resource value: 0x7f030003
			public const int Widget1 = 2130903043;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f050000
			public const int Toolbar = 2131034112;
			
			// aapt resource value: 0x7f050003
			public const int toolbar = 2131034115;
			
			// aapt resource value: 0x7f050004
			public const int notification = 2131034116;
			
			// aapt resource value: 0x7f050005
			public const int notificationImageView = 2131034117;
			
			// aapt resource value: 0x7f050006
			public const int txt_badge = 2131034118;
			
			// aapt resource value: 0x7f050007
			public const int cart_badge = 2131034119;
			
			// aapt resource value: 0x7f050008
			public const int profileImageView = 2131034120;
			
			// aapt resource value: 0x7f050009
			public const int imgProfilePic = 2131034121;
			
			// aapt resource value: 0x7f050002
			public const int textinputlayout = 2131034114;
			
			// aapt resource value: 0x7f05000a
			public const int widgetImage = 2131034122;
			
			// aapt resource value: 0x7f05000b
			public const int widgetText = 2131034123;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int icon = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int icon_non_alpha = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int kastlelogonew = 2130837506;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Raw {
			
			// aapt resource value: 0x7f040001
			public const int BleUnlock = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int BleValidation = 2130968578;
			
			// aapt resource value: 0x7f040000
			public const int BleError = 2130968576;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f060000
			public const int app_name = 2131099648;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public partial class Styleable {
			
			public static int[] ActionBar;
			
			public static int[] ActionBarLayout;
			
			public static int[] ActionMenuItemView;
			
			public static int[] ActionMode;
			
			public static int[] ActivityChooserView;
			
			public static int[] AlertDialog;
			
			public static int[] AppBarLayout;
			
			public static int[] AppBarLayoutStates;
			
			public static int[] AppBarLayout_Layout;
			
			public static int[] AppCompatImageView;
			
			public static int[] AppCompatSeekBar;
			
			public static int[] AppCompatTextHelper;
			
			public static int[] AppCompatTextView;
			
			public static int[] AppCompatTheme;
			
			public static int[] BottomNavigationView;
			
			public static int[] BottomSheetBehavior_Layout;
			
			public static int[] ButtonBarLayout;
			
			public static int[] CardView;
			
			public static int[] CirclePageIndicator;
			
			public static int[] CollapsingToolbarLayout;
			
			public static int[] CollapsingToolbarLayout_Layout;
			
			public static int[] ColorStateListItem;
			
			public static int[] CompoundButton;
			
			public static int[] CoordinatorLayout;
			
			public static int[] CoordinatorLayout_Layout;
			
			public static int[] DesignTheme;
			
			public static int[] DrawerArrowToggle;
			
			public static int[] FloatingActionButton;
			
			public static int[] FloatingActionButton_Behavior_Layout;
			
			public static int[] FontFamily;
			
			public static int[] FontFamilyFont;
			
			public static int[] ForegroundLinearLayout;
			
			public static int[] LinearLayoutCompat;
			
			public static int[] LinearLayoutCompat_Layout;
			
			public static int[] ListPopupWindow;
			
			public static int[] LoadingImageView;
			
			public static int[] MapAttrs;
			
			public static int[] MediaRouteButton;
			
			public static int[] MenuGroup;
			
			public static int[] MenuItem;
			
			public static int[] MenuView;
			
			public static int[] NavigationView;
			
			public static int[] PopupWindow;
			
			public static int[] PopupWindowBackgroundState;
			
			public static int[] ProgressWheel;
			
			public static int[] RecycleListView;
			
			public static int[] RecyclerView;
			
			public static int[] ScrimInsetsFrameLayout;
			
			public static int[] ScrollingViewBehavior_Layout;
			
			public static int[] SearchView;
			
			public static int[] SignInButton;
			
			public static int[] SnackbarLayout;
			
			public static int[] Spinner;
			
			public static int[] SwitchCompat;
			
			public static int[] TabItem;
			
			public static int[] TabLayout;
			
			public static int[] TextAppearance;
			
			public static int[] TextInputLayout;
			
			public static int[] Toolbar;
			
			public static int[] View;
			
			public static int[] ViewBackgroundHelper;
			
			public static int[] ViewPagerIndicator;
			
			public static int[] ViewStubCompat;
			
		}
		
		public partial class Xml {
			
			// aapt resource value: 0x7f070000
			public const int appwidgetprovider = 2131165184;
			
			// aapt resource value: 0x7f070001
			public const int file_paths = 2131165185;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}

		public partial class Style {
			
			// aapt resource value: 0x7f080000
			public const int MyTheme = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int Theme_Splash = 2131230721;
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style() {
			}
		}

	}
}
#pragma warning restore 1591
