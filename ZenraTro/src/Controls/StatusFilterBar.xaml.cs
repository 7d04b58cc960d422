/*
 * Draws a bar of four status tabs (all, new, pending, completed), each with a count label, and
 * highlights the selected one. Bindable properties let a page bind the selected filter, a command
 * and the four counts. Their change callbacks send values back through the CLR setters, so labels
 * and highlight colours follow the bound data. A tap on a tab's container runs one shared command
 * with that tab's status string. That command updates the selection and then passes the same
 * string to the bound StatusFilterChangedCommand.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenraTro.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusFilterBar : ContentView
    {
        /// <summary>
        /// Each change callback casts the owner and reassigns the new value through the matching
        /// CLR property. This way setter side effects such as recolouring or label writes also run
        /// when the value comes from a binding.
        /// </summary>
        public static readonly BindableProperty SelectedStatusFilterProperty = BindableProperty.Create("SelectedStatusFilter", typeof(string), typeof(StatusFilterBar), string.Empty, BindingMode.TwoWay, null, (bo, ov, nv) => (bo as StatusFilterBar).SelectedStatusFilter = (string)nv);
        public static readonly BindableProperty StatusFilterChangedCommandProperty = BindableProperty.Create("StatusFilterChanged", typeof(ICommand), typeof(StatusFilterBar), null, BindingMode.OneWay, null, (bo, ov, nv) => (bo as StatusFilterBar).StatusFilterChangedCommand = (ICommand)nv);

        /// <summary>
        /// Counts default to 0. The All and Completed labels are refreshed in OnPropertyChanged,
        /// while New and Pending write their labels inside their own setters.
        /// </summary>
        public static readonly BindableProperty AllImportSetsCountProperty = BindableProperty.Create("AllImportSetsCount", typeof(int), typeof(StatusFilterBar), 0, BindingMode.TwoWay, null, (bo, ov, nv) => (bo as StatusFilterBar).AllImportSetsCount = (int)nv);
        public static readonly BindableProperty NewImportSetsCountProperty = BindableProperty.Create("NewImportSetsCount", typeof(int), typeof(StatusFilterBar), 0, BindingMode.TwoWay, null, (bo, ov, nv) => (bo as StatusFilterBar).NewImportSetsCount = (int)nv);
        public static readonly BindableProperty PendingImportSetsCountProperty = BindableProperty.Create("PendingImportSetsCount", typeof(int), typeof(StatusFilterBar), 0, BindingMode.TwoWay, null, (bo, ov, nv) => (bo as StatusFilterBar).PendingImportSetsCount = (int)nv);
        public static readonly BindableProperty CompletedImportSetsCountProperty = BindableProperty.Create("CompletedImportSetsCount", typeof(int), typeof(StatusFilterBar), 0, BindingMode.TwoWay, null, (bo, ov, nv) => (bo as StatusFilterBar).CompletedImportSetsCount = (int)nv);

        public StatusFilterBar()
        {
            InitializeComponent();

            // Assigning the empty string runs the SelectedStatusFilter setter, which falls into
            // its default case and highlights the All tab at start-up.
            SelectedStatusFilter = string.Empty;
            AllImportSetsCount = 0;
            NewImportSetsCount = 0;
            PendingImportSetsCount = 0;
            CompletedImportSetsCount = 0;

            // One command serves all four tabs, told apart only by CommandParameter; CanExecute
            // always returns true, so taps are never disabled.
            MyStatusFilterTappedCommand = new Command(x => { OnStatusFilterTappedCommand(x); }, s => { return true; });

            //Assign the Tapped Gesture Commands to the myStatusFilterTappedCommand
            AllStatusContainer.GestureRecognizers.Add
            (new TapGestureRecognizer
            {
                Command = MyStatusFilterTappedCommand,
                CommandParameter = string.Empty
            });
            // The parameter strings must match the case labels in the SelectedStatusFilter setter
            // exactly, upper case included, or a tap will highlight All instead.
            NewStatusContainer.GestureRecognizers.Add
            (new TapGestureRecognizer
            {
                Command = MyStatusFilterTappedCommand,
                CommandParameter = "NEW"
            });
            PendingStatusContainer.GestureRecognizers.Add
            (new TapGestureRecognizer
            {
                Command = MyStatusFilterTappedCommand,
                CommandParameter = "PENDING"
            });
            CompletedStatusContainer.GestureRecognizers.Add
            (new TapGestureRecognizer
            {
                Command = MyStatusFilterTappedCommand,
                CommandParameter = "COMPLETED"
            });
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // This runs after base handling, so the getters read the stored value. Only All and
            // Completed are handled here because the New and Pending setters write their own
            // labels.
            base.OnPropertyChanged(propertyName);

            //Set your custom class control properties dependancies here
            if (propertyName == AllImportSetsCountProperty.PropertyName)
                AllImportSetsCountLabel.Text = AllImportSetsCount.ToString();

            if (propertyName == CompletedImportSetsCountProperty.PropertyName)
                CompletedImportSetsCountLabel.Text = CompletedImportSetsCount.ToString();
        }

        public int AllImportSetsCount
        {
            get { return (int)GetValue(AllImportSetsCountProperty); }
            set { SetValue(AllImportSetsCountProperty, value); }
        }

        public int NewImportSetsCount
        {
            get { return (int)GetValue(NewImportSetsCountProperty); }
            set 
            {
                // The label is written from the incoming value before it is stored, whether the
                // setter is reached from code or from the bindable property callback.
                NewImportSetsCountLabel.Text = value.ToString();
                SetValue(NewImportSetsCountProperty, value); 
            }
        }
        public int PendingImportSetsCount
        {
            get { return (int)GetValue(PendingImportSetsCountProperty); }
            set
            {
                PendingImportSetsCountLabel.Text = value.ToString();
                SetValue(PendingImportSetsCountProperty, value);
            }
        }

        public int CompletedImportSetsCount
        {
            get { return (int)GetValue(CompletedImportSetsCountProperty); }
            set { SetValue(CompletedImportSetsCountProperty, value); }
        }

        public string SelectedStatusFilter
        {
            get
            {
                return (string)GetValue(SelectedStatusFilterProperty);
            }
            set
            {
                // Every tab is first reset to the control's own background colour and gray text,
                // so only one tab stays highlighted after any change.
                AllStatusContainer.BackgroundColor = BackgroundColor;
                NewStatusContainer.BackgroundColor = BackgroundColor;
                PendingStatusContainer.BackgroundColor = BackgroundColor;
                CompletedStatusContainer.BackgroundColor = BackgroundColor;

                AllStatusBottomBorder.Color = BackgroundColor;
                NewStatusBottomBorder.Color = BackgroundColor;
                PendingStatusBottomBorder.Color = BackgroundColor;
                CompletedStatusBottomBorder.Color = BackgroundColor;

                AllStatusLabel.TextColor = Color.Gray;
                NewStatusLabel.TextColor = Color.Gray;
                PendingStatusLabel.TextColor = Color.Gray;
                CompletedStatusLabel.TextColor = Color.Gray;

                // Example: "PENDING" leaves All, New and Completed gray and gives the Pending
                // label and bottom border the accent colour. Any other string, including empty or
                // null, selects All.
                switch (value)
                {
                    case "NEW":
                        NewStatusLabel.TextColor = Color.Accent;
                        NewStatusBottomBorder.Color = Color.Accent;
                        break;
                    case "PENDING":
                        PendingStatusLabel.TextColor = Color.Accent;
                        PendingStatusBottomBorder.Color = Color.Accent;
                        break;
                    case "COMPLETED":
                        CompletedStatusLabel.TextColor = Color.Accent;
                        CompletedStatusBottomBorder.Color = Color.Accent;
                        break;
                    default:
                        AllStatusLabel.TextColor = Color.Accent;
                        AllStatusBottomBorder.Color = Color.Accent;
                        break;
                }

                // Stored after the visuals are updated; with the TwoWay default mode the bound
                // source receives the new filter.
                SetValue(SelectedStatusFilterProperty, value);
            }
        }

        public event EventHandler StatusFilterChanged;
        public ICommand StatusFilterChangedCommand
        {
            get { return (ICommand)GetValue(StatusFilterChangedCommandProperty); }
            set { SetValue(StatusFilterChangedCommandProperty, value); }
        }

        public ICommand MyStatusFilterTappedCommand { get; set; }

        void OnStatusFilterTappedCommand(object s)
        {
            this.SelectedStatusFilter = (string)s;
            // The selection is applied before the command runs. Because of the null-conditional
            // call, a tap with no bound command only changes the highlight.
            StatusFilterChangedCommand?.Execute(s);
        }
    }
}
