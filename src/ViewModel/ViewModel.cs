using System;
using System.Windows.Controls;
using HRR.Model.Chiller;

namespace HRR.ViewModel
{
    /// <summary>
    /// Base class for the shell and its child views. It receives chiller, feedback and view-change
    /// events through the virtual hooks below.
    /// </summary>
    public abstract class ViewModel : ObservableObject
    {
        // Manages the life cycle of the corresponding ViewModel Child Controls
        public ViewModel(string name, MainWindowViewModel shell)
        {
            Name = name; // Identifies the corresponding ViewModel Child Control
            Shell = shell;
        }

        public string Name { get; private set; }
        public MainWindowViewModel Shell { get; }
        public ViewModelDescriptor.ViewType ViewType
        {
            get
            {
                // The shell is recognised by reference, meaning a view model that is its own
                // Shell.
                return this == Shell ? ViewModelDescriptor.ViewType.Shell : ViewModelDescriptor.ViewType.SubView;
            }
        }

        // Purpose: Allows live Refreshing of the Chiller Details by the corresponding ViewModels
        public virtual void OnChillerRefreshed(object sender, EventArgs e)
        {

        }
        
        public virtual void OnChillerCreated(object sender, EventArgs e)
        {

        }

        // Purpose: Allow Execution of Code by the corresponding ViewModels when the user confirms an Action
        public virtual void OnUserFeedbackReceived(ViewModelDescriptor.ConfirmedAction confirmedAction, bool confirmation)
        {

        }

        // Purpose: Allow Execution of Code by the corresponding ViewModels when the ViewModel Changes
        public virtual void ViewModelChanged()
        {
        }
    }
}
