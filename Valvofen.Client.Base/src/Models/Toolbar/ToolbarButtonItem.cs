/*
 * Holds the bindable state of one toolbar button. Every property setter stores the new value and
 * raises a change notification, even when the value is unchanged, so bound views refresh on each
 * assignment. Name is fixed in the constructor and raises no notification.
 */
using System.Windows.Input;
using System.Windows.Media;
using Ascon.Pilot.Theme.Controls;
using Prism.Mvvm;

namespace Valvofen.Client.Base.Models.Toolbar
{
    /// <summary>
    /// Элемент панели кнопки
    /// </summary>
    public class ToolbarButtonItem : BindableBase, IToolbarButtonItem
    {
        private object _header;
        private ImageSource _icon;
        private ICommand _command;
        private object _commandParameter;
        /// <summary>
        /// Nullable, so a button can hold an unset state besides enabled and disabled; this model
        /// itself never interprets null.
        /// </summary>
        private bool? _isEnabled;
        private bool _showCaption;

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Заголовок
        /// </summary>
        public object Header { get => _header; set { _header = value; RaisePropertyChanged("Header"); } }

        /// <summary>
        /// Иконка
        /// </summary>
        public ImageSource Icon { get => _icon; set { _icon = value; RaisePropertyChanged("Icon"); } }

        /// <summary>
        /// Команда, выполняемая при выборе данного элемента панели кнопок
        /// </summary>
        public ICommand Command { get => _command; set { _command = value; RaisePropertyChanged("Command"); } }

        /// <summary>
        /// Команды параметр
        /// </summary>
        public object CommandParameter
        {
            get => _commandParameter;
            set
            {
                _commandParameter = value;
                // The notification names are string literals, so renaming a property without
                // changing its literal stops bindings to the new name from updating.
                RaisePropertyChanged("CommandParameter");
            }
        }

        /// <summary>
        /// Использование элемента
        /// </summary>
        public bool? IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;

                RaisePropertyChanged("IsEnabled");
            }
        }

        public bool ShowCaption
        {
            get => _showCaption;
            set
            {
                _showCaption = value;
                RaisePropertyChanged("ShowCaption");
            }
        }

        /// <summary>
        /// Only Name is set here; the other properties keep their defaults until assigned.
        /// </summary>
        public ToolbarButtonItem(string name)
        {
            Name = name;
        }
    }
}
