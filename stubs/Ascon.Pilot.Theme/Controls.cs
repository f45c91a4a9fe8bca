// Заглушка (stand-in) Ascon.Pilot.Theme: элементы темы клиента Pilot-ICE, которые называют код и XAML Valvofen.Client.
// Это не реализация темы Pilot: окна и поля ввода ведут себя как обычные элементы WPF.
using System.Windows;
using System.Windows.Controls;

namespace Ascon.Pilot.Theme.Controls
{
    /// <summary>
    /// Окно в стиле Pilot (здесь обычное окно WPF)
    /// </summary>
    public class PureWindow : Window
    {
    }

    /// <summary>
    /// Поле ввода с кнопкой (здесь обычное текстовое поле)
    /// </summary>
    public class ButtonEdit : TextBox
    {
    }

    /// <summary>
    /// Элемент панели кнопок
    /// </summary>
    public interface IToolbarButtonItem
    {
    }
}
