// Заглушка (stand-in) набора иконок темы Pilot: пустые изображения под именами, которые называет код.
using System.Windows.Media;

namespace Ascon.Pilot.Theme
{
    /// <summary>
    /// Иконки темы
    /// </summary>
    public class Icons
    {
        public static Icons Instance { get; } = new Icons();

        public ImageSource FolderIcon { get; } = new DrawingImage();
        public ImageSource DeleteIcon { get; } = new DrawingImage();
        public ImageSource EditIcon { get; } = new DrawingImage();
        public ImageSource FilterSettingsIcon { get; } = new DrawingImage();
        public ImageSource CreateWorkflowIcon { get; } = new DrawingImage();
    }
}
