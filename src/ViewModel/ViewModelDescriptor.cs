/*
 * Collects the view and view model names as string constants, together with small enums for
 * confirmed actions, prompt kinds, view kinds and kinds of user prompt.
 */
namespace HRR.ViewModel
{
    public static class ViewModelDescriptor
    {
        public const string AboutViewModelName = "About";
        public const string AlarmViewModelName = "Alarm";
        public const string CustomerCommunicationViewModelName = "CustomerCommunication";
        public const string DiagramAirViewModelName = "DiagramAir";
        public const string DiagramWaterViewModelName = "DiagramWater";
        public const string GraphViewModelName = "Graph";
        public const string MaintenanceViewModelName = "Maintenance";
        public const string MainWindowViewModelName = "MainWindow";
        public const string SettingsViewModelName = "Settings";
        public const string SpecificationViewModelName = "Specification";
        public const string WelcomeViewModelName = "Welcome";

        /// <summary>
        /// The view names the shell switches between; Diagram stands for DiagramAir or
        /// DiagramWater, chosen by the cooling type.
        /// </summary>
        public static class ViewName
        {
            /// <summary>
            /// Except Diagram, each view name is the matching view model constant, so changing one
            /// changes the other.
            /// </summary>
            public const string About = AboutViewModelName;
            public const string Diagram = "Diagram";
            public const string DiagramAir = DiagramAirViewModelName;
            public const string DiagramWater = DiagramWaterViewModelName;
            public const string Graph = GraphViewModelName;
            public const string Welcome = WelcomeViewModelName;
        }

        /// <summary>
        /// ConfirmedAction.ResetTime is 2 while PromptType.ResetTime is 0; the enums are separate
        /// and their values do not match.
        /// </summary>
        public enum ConfirmedAction
        {
            ManualConnection,
            Disconnection,
            ResetTime,
            FactoryReset,
        }

        public enum PromptType
        {
            ResetTime,
            SaveLog,
        }

        public enum ViewType
        {
            Shell,
            SubView
        }

        /// <summary>
        /// Values run 0 to 2 in declaration order, so inserting a member shifts those after it.
        /// </summary>
        public enum UserPrompts
        {
            ConfirmedAction,
            FadingInformation,
            ConfirmedInformation,
        }
    }
}
