namespace XnaGame {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("XnaGame.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string _About {
            get {
                return ResourceManager.GetString("_About", resourceCulture);
            }
        }
        
        internal static string _Name {
            get {
                return ResourceManager.GetString("_Name", resourceCulture);
            }
        }
        
        internal static string AbilityAccuracy {
            get {
                return ResourceManager.GetString("AbilityAccuracy", resourceCulture);
            }
        }
        
        internal static string AbilityAgility {
            get {
                return ResourceManager.GetString("AbilityAgility", resourceCulture);
            }
        }
        
        internal static string AbilityEndurance {
            get {
                return ResourceManager.GetString("AbilityEndurance", resourceCulture);
            }
        }
        
        internal static string Action1 {
            get {
                return ResourceManager.GetString("Action1", resourceCulture);
            }
        }
        
        internal static string Action2 {
            get {
                return ResourceManager.GetString("Action2", resourceCulture);
            }
        }
        
        internal static string ChooseGunmanBody {
            get {
                return ResourceManager.GetString("ChooseGunmanBody", resourceCulture);
            }
        }
        
        internal static string ChooseGunmanGender {
            get {
                return ResourceManager.GetString("ChooseGunmanGender", resourceCulture);
            }
        }
        
        internal static string ChooseGunmanGuns {
            get {
                return ResourceManager.GetString("ChooseGunmanGuns", resourceCulture);
            }
        }
        
        internal static string ChooseGunmanHat {
            get {
                return ResourceManager.GetString("ChooseGunmanHat", resourceCulture);
            }
        }
        
        internal static string ChooseGunmanHead {
            get {
                return ResourceManager.GetString("ChooseGunmanHead", resourceCulture);
            }
        }
        
        internal static string ConfirmAbandonLine1 {
            get {
                return ResourceManager.GetString("ConfirmAbandonLine1", resourceCulture);
            }
        }
        
        internal static string ConfirmAbandonLine2 {
            get {
                return ResourceManager.GetString("ConfirmAbandonLine2", resourceCulture);
            }
        }
        
        internal static string ConfirmExit {
            get {
                return ResourceManager.GetString("ConfirmExit", resourceCulture);
            }
        }
        
        internal static string ControlMethodA {
            get {
                return ResourceManager.GetString("ControlMethodA", resourceCulture);
            }
        }
        
        internal static string ControlMethodB {
            get {
                return ResourceManager.GetString("ControlMethodB", resourceCulture);
            }
        }
        
        internal static string ControlsA_DPad {
            get {
                return ResourceManager.GetString("ControlsA_DPad", resourceCulture);
            }
        }
        
        internal static string ControlsA_LS {
            get {
                return ResourceManager.GetString("ControlsA_LS", resourceCulture);
            }
        }
        
        internal static string ControlsA_RS {
            get {
                return ResourceManager.GetString("ControlsA_RS", resourceCulture);
            }
        }
        
        internal static string ControlsB_DPad {
            get {
                return ResourceManager.GetString("ControlsB_DPad", resourceCulture);
            }
        }
        
        internal static string ControlsB_LS {
            get {
                return ResourceManager.GetString("ControlsB_LS", resourceCulture);
            }
        }
        
        internal static string ControlsB_RS {
            get {
                return ResourceManager.GetString("ControlsB_RS", resourceCulture);
            }
        }
        
        internal static string EndGameOver {
            get {
                return ResourceManager.GetString("EndGameOver", resourceCulture);
            }
        }
        
        internal static string EndPlayerWins {
            get {
                return ResourceManager.GetString("EndPlayerWins", resourceCulture);
            }
        }
        
        internal static string GamePadA {
            get {
                return ResourceManager.GetString("GamePadA", resourceCulture);
            }
        }
        
        internal static string GamePadB {
            get {
                return ResourceManager.GetString("GamePadB", resourceCulture);
            }
        }
        
        internal static string GamePadBack {
            get {
                return ResourceManager.GetString("GamePadBack", resourceCulture);
            }
        }
        
        internal static string GamePadDPad_A {
            get {
                return ResourceManager.GetString("GamePadDPad_A", resourceCulture);
            }
        }
        
        internal static string GamePadDPad_B {
            get {
                return ResourceManager.GetString("GamePadDPad_B", resourceCulture);
            }
        }
        
        internal static string GamePadGuide {
            get {
                return ResourceManager.GetString("GamePadGuide", resourceCulture);
            }
        }
        
        internal static string GamePadLB {
            get {
                return ResourceManager.GetString("GamePadLB", resourceCulture);
            }
        }
        
        internal static string GamePadLS_A {
            get {
                return ResourceManager.GetString("GamePadLS_A", resourceCulture);
            }
        }
        
        internal static string GamePadLS_B {
            get {
                return ResourceManager.GetString("GamePadLS_B", resourceCulture);
            }
        }
        
        internal static string GamePadLT {
            get {
                return ResourceManager.GetString("GamePadLT", resourceCulture);
            }
        }
        
        internal static string GamePadRB {
            get {
                return ResourceManager.GetString("GamePadRB", resourceCulture);
            }
        }
        
        internal static string GamePadRS_A {
            get {
                return ResourceManager.GetString("GamePadRS_A", resourceCulture);
            }
        }
        
        internal static string GamePadRS_B {
            get {
                return ResourceManager.GetString("GamePadRS_B", resourceCulture);
            }
        }
        
        internal static string GamePadRT {
            get {
                return ResourceManager.GetString("GamePadRT", resourceCulture);
            }
        }
        
        internal static string GamePadStart {
            get {
                return ResourceManager.GetString("GamePadStart", resourceCulture);
            }
        }
        
        internal static string GamePadX {
            get {
                return ResourceManager.GetString("GamePadX", resourceCulture);
            }
        }
        
        internal static string GamePadY {
            get {
                return ResourceManager.GetString("GamePadY", resourceCulture);
            }
        }
        
        internal static string HelpMenuTitle {
            get {
                return ResourceManager.GetString("HelpMenuTitle", resourceCulture);
            }
        }
        
        internal static string HelpPag0 {
            get {
                return ResourceManager.GetString("HelpPag0", resourceCulture);
            }
        }
        
        internal static string HelpPag1L1 {
            get {
                return ResourceManager.GetString("HelpPag1L1", resourceCulture);
            }
        }
        
        internal static string HelpPag1L2 {
            get {
                return ResourceManager.GetString("HelpPag1L2", resourceCulture);
            }
        }
        
        internal static string HelpPag1L3 {
            get {
                return ResourceManager.GetString("HelpPag1L3", resourceCulture);
            }
        }
        
        internal static string HelpPag1L4 {
            get {
                return ResourceManager.GetString("HelpPag1L4", resourceCulture);
            }
        }
        
        internal static string HelpPag1L5 {
            get {
                return ResourceManager.GetString("HelpPag1L5", resourceCulture);
            }
        }
        
        internal static string HelpPag2L1 {
            get {
                return ResourceManager.GetString("HelpPag2L1", resourceCulture);
            }
        }
        
        internal static string HelpPag2L2 {
            get {
                return ResourceManager.GetString("HelpPag2L2", resourceCulture);
            }
        }
        
        internal static string HelpPag2L3 {
            get {
                return ResourceManager.GetString("HelpPag2L3", resourceCulture);
            }
        }
        
        internal static string HelpPag2L4 {
            get {
                return ResourceManager.GetString("HelpPag2L4", resourceCulture);
            }
        }
        
        internal static string HelpPag3L1 {
            get {
                return ResourceManager.GetString("HelpPag3L1", resourceCulture);
            }
        }
        
        internal static string HelpPag3L2 {
            get {
                return ResourceManager.GetString("HelpPag3L2", resourceCulture);
            }
        }
        
        internal static string HelpPag3L3 {
            get {
                return ResourceManager.GetString("HelpPag3L3", resourceCulture);
            }
        }
        
        internal static string HelpPag3L4 {
            get {
                return ResourceManager.GetString("HelpPag3L4", resourceCulture);
            }
        }
        
        internal static string HelpPag4L1 {
            get {
                return ResourceManager.GetString("HelpPag4L1", resourceCulture);
            }
        }
        
        internal static string HelpPag4L2 {
            get {
                return ResourceManager.GetString("HelpPag4L2", resourceCulture);
            }
        }
        
        internal static string HelpPag4L3 {
            get {
                return ResourceManager.GetString("HelpPag4L3", resourceCulture);
            }
        }
        
        internal static string HiScoresKilled {
            get {
                return ResourceManager.GetString("HiScoresKilled", resourceCulture);
            }
        }
        
        internal static string InfoBack {
            get {
                return ResourceManager.GetString("InfoBack", resourceCulture);
            }
        }
        
        internal static string InfoBackLeave {
            get {
                return ResourceManager.GetString("InfoBackLeave", resourceCulture);
            }
        }
        
        internal static string InfoCancel {
            get {
                return ResourceManager.GetString("InfoCancel", resourceCulture);
            }
        }
        
        internal static string InfoContinue {
            get {
                return ResourceManager.GetString("InfoContinue", resourceCulture);
            }
        }
        
        internal static string InfoDefault {
            get {
                return ResourceManager.GetString("InfoDefault", resourceCulture);
            }
        }
        
        internal static string InfoDelete {
            get {
                return ResourceManager.GetString("InfoDelete", resourceCulture);
            }
        }
        
        internal static string InfoLeave {
            get {
                return ResourceManager.GetString("InfoLeave", resourceCulture);
            }
        }
        
        internal static string InfoMainMenu {
            get {
                return ResourceManager.GetString("InfoMainMenu", resourceCulture);
            }
        }
        
        internal static string InfoNavigate {
            get {
                return ResourceManager.GetString("InfoNavigate", resourceCulture);
            }
        }
        
        internal static string InfoPurchase {
            get {
                return ResourceManager.GetString("InfoPurchase", resourceCulture);
            }
        }
        
        internal static string InfoSave {
            get {
                return ResourceManager.GetString("InfoSave", resourceCulture);
            }
        }
        
        internal static string InfoSelect {
            get {
                return ResourceManager.GetString("InfoSelect", resourceCulture);
            }
        }
        
        internal static string LoadingText {
            get {
                return ResourceManager.GetString("LoadingText", resourceCulture);
            }
        }
        
        internal static string MainMenuContinue {
            get {
                return ResourceManager.GetString("MainMenuContinue", resourceCulture);
            }
        }
        
        internal static string MainMenuExit {
            get {
                return ResourceManager.GetString("MainMenuExit", resourceCulture);
            }
        }
        
        internal static string MainMenuHelpOptions {
            get {
                return ResourceManager.GetString("MainMenuHelpOptions", resourceCulture);
            }
        }
        
        internal static string MainMenuLoadGame {
            get {
                return ResourceManager.GetString("MainMenuLoadGame", resourceCulture);
            }
        }
        
        internal static string MainMenuNewGame {
            get {
                return ResourceManager.GetString("MainMenuNewGame", resourceCulture);
            }
        }
        
        internal static string MainMenuScores {
            get {
                return ResourceManager.GetString("MainMenuScores", resourceCulture);
            }
        }
        
        internal static string MainMenuTitle {
            get {
                return ResourceManager.GetString("MainMenuTitle", resourceCulture);
            }
        }
        
        internal static string MapGoCity {
            get {
                return ResourceManager.GetString("MapGoCity", resourceCulture);
            }
        }
        
        internal static string MessageBoxClose {
            get {
                return ResourceManager.GetString("MessageBoxClose", resourceCulture);
            }
        }
        
        internal static string MessageBoxNo {
            get {
                return ResourceManager.GetString("MessageBoxNo", resourceCulture);
            }
        }
        
        internal static string MessageBoxOk {
            get {
                return ResourceManager.GetString("MessageBoxOk", resourceCulture);
            }
        }
        
        internal static string MessageBoxYes {
            get {
                return ResourceManager.GetString("MessageBoxYes", resourceCulture);
            }
        }
        
        internal static string NewGameChangeGunman {
            get {
                return ResourceManager.GetString("NewGameChangeGunman", resourceCulture);
            }
        }
        
        internal static string NewGameChangeTour {
            get {
                return ResourceManager.GetString("NewGameChangeTour", resourceCulture);
            }
        }
        
        internal static string NewGameDifficulty {
            get {
                return ResourceManager.GetString("NewGameDifficulty", resourceCulture);
            }
        }
        
        internal static string NewGameDifficulty0 {
            get {
                return ResourceManager.GetString("NewGameDifficulty0", resourceCulture);
            }
        }
        
        internal static string NewGameDifficulty1 {
            get {
                return ResourceManager.GetString("NewGameDifficulty1", resourceCulture);
            }
        }
        
        internal static string NewGameDifficulty2 {
            get {
                return ResourceManager.GetString("NewGameDifficulty2", resourceCulture);
            }
        }
        
        internal static string NewGameLongTour {
            get {
                return ResourceManager.GetString("NewGameLongTour", resourceCulture);
            }
        }
        
        internal static string NewGameMediumTour {
            get {
                return ResourceManager.GetString("NewGameMediumTour", resourceCulture);
            }
        }
        
        internal static string NewGameMultiplayer {
            get {
                return ResourceManager.GetString("NewGameMultiplayer", resourceCulture);
            }
        }
        
        internal static string NewGameShortTour {
            get {
                return ResourceManager.GetString("NewGameShortTour", resourceCulture);
            }
        }
        
        internal static string NewGameSinglePlayer {
            get {
                return ResourceManager.GetString("NewGameSinglePlayer", resourceCulture);
            }
        }
        
        internal static string NewGameStart {
            get {
                return ResourceManager.GetString("NewGameStart", resourceCulture);
            }
        }
        
        internal static string NewGameTourCities {
            get {
                return ResourceManager.GetString("NewGameTourCities", resourceCulture);
            }
        }
        
        internal static string OptionsMenuAutoAimOff {
            get {
                return ResourceManager.GetString("OptionsMenuAutoAimOff", resourceCulture);
            }
        }
        
        internal static string OptionsMenuAutoAimOn {
            get {
                return ResourceManager.GetString("OptionsMenuAutoAimOn", resourceCulture);
            }
        }
        
        internal static string OptionsMenuAutoCameraOff {
            get {
                return ResourceManager.GetString("OptionsMenuAutoCameraOff", resourceCulture);
            }
        }
        
        internal static string OptionsMenuAutoCameraOn {
            get {
                return ResourceManager.GetString("OptionsMenuAutoCameraOn", resourceCulture);
            }
        }
        
        internal static string OptionsMenuAutoCenterOff {
            get {
                return ResourceManager.GetString("OptionsMenuAutoCenterOff", resourceCulture);
            }
        }
        
        internal static string OptionsMenuAutoCenterOn {
            get {
                return ResourceManager.GetString("OptionsMenuAutoCenterOn", resourceCulture);
            }
        }
        
        internal static string OptionsMenuControls {
            get {
                return ResourceManager.GetString("OptionsMenuControls", resourceCulture);
            }
        }
        
        internal static string OptionsMenuGameplay {
            get {
                return ResourceManager.GetString("OptionsMenuGameplay", resourceCulture);
            }
        }
        
        internal static string OptionsMenuInvertYNo {
            get {
                return ResourceManager.GetString("OptionsMenuInvertYNo", resourceCulture);
            }
        }
        
        internal static string OptionsMenuInvertYYes {
            get {
                return ResourceManager.GetString("OptionsMenuInvertYYes", resourceCulture);
            }
        }
        
        internal static string OptionsMenuSound {
            get {
                return ResourceManager.GetString("OptionsMenuSound", resourceCulture);
            }
        }
        
        internal static string PauseMenuAbandon {
            get {
                return ResourceManager.GetString("PauseMenuAbandon", resourceCulture);
            }
        }
        
        internal static string PauseMenuHelp {
            get {
                return ResourceManager.GetString("PauseMenuHelp", resourceCulture);
            }
        }
        
        internal static string PauseMenuOptions {
            get {
                return ResourceManager.GetString("PauseMenuOptions", resourceCulture);
            }
        }
        
        internal static string PauseMenuResume {
            get {
                return ResourceManager.GetString("PauseMenuResume", resourceCulture);
            }
        }
        
        internal static string PauseMenuTitle {
            get {
                return ResourceManager.GetString("PauseMenuTitle", resourceCulture);
            }
        }
        
        internal static string PlayerIndex {
            get {
                return ResourceManager.GetString("PlayerIndex", resourceCulture);
            }
        }
        
        internal static string PressStart {
            get {
                return ResourceManager.GetString("PressStart", resourceCulture);
            }
        }
        
        internal static string SlotAutosave {
            get {
                return ResourceManager.GetString("SlotAutosave", resourceCulture);
            }
        }
        
        internal static string SlotChange {
            get {
                return ResourceManager.GetString("SlotChange", resourceCulture);
            }
        }
        
        internal static string SlotCompleted {
            get {
                return ResourceManager.GetString("SlotCompleted", resourceCulture);
            }
        }
        
        internal static string SlotEmpty {
            get {
                return ResourceManager.GetString("SlotEmpty", resourceCulture);
            }
        }
        
        internal static string SlotNumber {
            get {
                return ResourceManager.GetString("SlotNumber", resourceCulture);
            }
        }
        
        internal static string SoundOptionsMusic {
            get {
                return ResourceManager.GetString("SoundOptionsMusic", resourceCulture);
            }
        }
        
        internal static string SoundOptionsSoundEffects {
            get {
                return ResourceManager.GetString("SoundOptionsSoundEffects", resourceCulture);
            }
        }
        
        internal static string StatsHits {
            get {
                return ResourceManager.GetString("StatsHits", resourceCulture);
            }
        }
        
        internal static string StatsKills {
            get {
                return ResourceManager.GetString("StatsKills", resourceCulture);
            }
        }
        
        internal static string StatsScore {
            get {
                return ResourceManager.GetString("StatsScore", resourceCulture);
            }
        }
        
        internal static string StatsScoreNF {
            get {
                return ResourceManager.GetString("StatsScoreNF", resourceCulture);
            }
        }
        
        internal static string StatsShots {
            get {
                return ResourceManager.GetString("StatsShots", resourceCulture);
            }
        }
        
        internal static string StatsTime {
            get {
                return ResourceManager.GetString("StatsTime", resourceCulture);
            }
        }
        
        internal static string Storage0 {
            get {
                return ResourceManager.GetString("Storage0", resourceCulture);
            }
        }
        
        internal static string Storage1 {
            get {
                return ResourceManager.GetString("Storage1", resourceCulture);
            }
        }
        
        internal static string Storage2 {
            get {
                return ResourceManager.GetString("Storage2", resourceCulture);
            }
        }
        
        internal static string Storage3 {
            get {
                return ResourceManager.GetString("Storage3", resourceCulture);
            }
        }
        
        internal static string Storage4 {
            get {
                return ResourceManager.GetString("Storage4", resourceCulture);
            }
        }
        
        internal static string Storage5 {
            get {
                return ResourceManager.GetString("Storage5", resourceCulture);
            }
        }
        
        internal static string Storage6 {
            get {
                return ResourceManager.GetString("Storage6", resourceCulture);
            }
        }
        
        internal static string WarningAddPlayer {
            get {
                return ResourceManager.GetString("WarningAddPlayer", resourceCulture);
            }
        }
        
        internal static string WarningController {
            get {
                return ResourceManager.GetString("WarningController", resourceCulture);
            }
        }
        
        internal static string WarningDelete {
            get {
                return ResourceManager.GetString("WarningDelete", resourceCulture);
            }
        }
        
        internal static string WarningExitCity {
            get {
                return ResourceManager.GetString("WarningExitCity", resourceCulture);
            }
        }
        
        internal static string WarningHealth {
            get {
                return ResourceManager.GetString("WarningHealth", resourceCulture);
            }
        }
        
        internal static string WarningLIVE1 {
            get {
                return ResourceManager.GetString("WarningLIVE1", resourceCulture);
            }
        }
        
        internal static string WarningLIVE2 {
            get {
                return ResourceManager.GetString("WarningLIVE2", resourceCulture);
            }
        }
        
        internal static string WarningLIVE3 {
            get {
                return ResourceManager.GetString("WarningLIVE3", resourceCulture);
            }
        }
        
        internal static string WarningOffLimits {
            get {
                return ResourceManager.GetString("WarningOffLimits", resourceCulture);
            }
        }
        
        internal static string WarningOutOfAmmo1 {
            get {
                return ResourceManager.GetString("WarningOutOfAmmo1", resourceCulture);
            }
        }
        
        internal static string WarningOutOfAmmo2 {
            get {
                return ResourceManager.GetString("WarningOutOfAmmo2", resourceCulture);
            }
        }
        
        internal static string WarningOverwrite {
            get {
                return ResourceManager.GetString("WarningOverwrite", resourceCulture);
            }
        }
        
        internal static string WarningReload {
            get {
                return ResourceManager.GetString("WarningReload", resourceCulture);
            }
        }
        
        internal static string WarningTrial {
            get {
                return ResourceManager.GetString("WarningTrial", resourceCulture);
            }
        }
    }
}
