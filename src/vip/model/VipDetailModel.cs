/*
 * Holds a member's detail-view state on top of Vip. Setting ReadOnly updates the button flag, the
 * caption and the background in one step, so the view switches between viewing and editing by
 * flipping one value. Each setter raises a change notification through the OnPropertyChanged
 * inherited from Vip.
 */
using System.Windows;
using System.Windows.Media;

namespace RenlaDex.vip.model
{
    public class VipDetailModel : Vip
    {
        /// <summary>
        /// Starts in viewing mode, which matches the defaults of the fields below.
        /// </summary>
        private bool _readOnly = true;
        private bool _showCzBtn = true;
        private string _editButtonText = "编辑";
        private Brush _textBoxBg = Brushes.Transparent;
        /// <summary>
        /// Nothing in this class changes it, so it stays collapsed unless set from outside.
        /// </summary>
        private Visibility _tkButtonVisibility = Visibility.Collapsed;
        public Visibility TkButtonVisibility
        {
            get {return _tkButtonVisibility;}
            set
            {
                _tkButtonVisibility = value;
                OnPropertyChanged("TkButtonVisibility");
            }
        }
        public string EditButtonText
        {
            get { return _editButtonText; }
            set
            {
                _editButtonText = value;
                OnPropertyChanged("EditButtonText");
            }
        }

        public bool ReadOnly
        {
            get { return _readOnly;}
            set
            {
                _readOnly = value;
                // Leaving read-only hides the Cz button, swaps the caption to its second text and
                // makes the text boxes white. Returning restores all three defaults. These
                // dependent notifications fire before ReadOnly's own.
                if (value == false)
                {
                    ShowCzBtn = false;
                    EditButtonText = "取消";
                    TextBoxBg = Brushes.White;
                }
                else
                {
                    ShowCzBtn = true;
                    EditButtonText = "编辑";
                    TextBoxBg = Brushes.Transparent;
                }
                OnPropertyChanged("ReadOnly");
            }
        }

        public bool ShowCzBtn
        {
            get { return _showCzBtn; }
            set
            {
                _showCzBtn = value;
                OnPropertyChanged("ShowCzBtn");
            }
        }

        public Brush TextBoxBg
        {
            get { return _textBoxBg; }
            set
            {
                _textBoxBg = value;
                OnPropertyChanged("TextBoxBg");
            }
        }
    }
}
