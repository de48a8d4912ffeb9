using System.Collections.ObjectModel;
using System.Waf.Applications;
using System.Windows.Input;

namespace Torritix.Tuning.Common.Applications.DataModels
{
    /// <summary>
    /// One toolbar or menu button: its caption, hint, glyphs and the command it runs.
    /// </summary>
    public class BarButtonDataModel : DataModel
    {
        private string FName;
        private string FDisplayName;
        private string FHints;
        private ICommand FCommandAction;
        private ToolBarGlyphType FGlyph;
        private ToolBarGlyphType FLargeGlyph;

        public string Name
        {
            get { return FName; }
            set
            {
                // Assigning an equal value raises no change notification. Strings compare by
                // content here, while the command below compares by reference.
                if (FName != value)
                {
                    FName = value;
                    RaisePropertyChanged(() => Name);
                }
            }
        }

        public string DisplayName
        {
            get { return FDisplayName; }
            set
            {
                if (FDisplayName != value)
                {
                    FDisplayName = value;
                    RaisePropertyChanged(() => DisplayName);
                }
            }
        }

        public string Hints
        {
            get { return FHints; }
            set
            {
                if (FHints != value)
                {
                    FHints = value;
                    RaisePropertyChanged(() => Hints);
                }
            }
        }

        public ICommand CommandAction
        {
            get { return FCommandAction; }
            set
            {
                if (FCommandAction != value)
                {
                    FCommandAction = value;
                    RaisePropertyChanged(() => CommandAction);
                }
            }
        }

        public ToolBarGlyphType Glyph
        {
            get { return FGlyph; }
            set
            {
                if (FGlyph != value)
                {
                    FGlyph = value;
                    RaisePropertyChanged(() => Glyph);
                }
            }
        }

        public ToolBarGlyphType LargeGlyph
        {
            get { return FLargeGlyph; }
            set
            {
                if (FLargeGlyph != value)
                {
                    FLargeGlyph = value;
                    RaisePropertyChanged(() => LargeGlyph);
                }
            }
        }
    }

    /// <summary>
    /// A button that opens a list of sub-buttons.
    /// </summary>
    public class BarSubButtonDataModel : BarButtonDataModel
    {
        /// <summary>
        /// The collection is never replaced, so bindings follow it through its own change
        /// notifications and the property never raises one.
        /// </summary>
        private readonly ObservableCollection<BarButtonDataModel> FSubItemLinks = new ObservableCollection<BarButtonDataModel>();

        public ObservableCollection<BarButtonDataModel> SubItemLinks
        {
            get { return FSubItemLinks; }
        }
    }
}
