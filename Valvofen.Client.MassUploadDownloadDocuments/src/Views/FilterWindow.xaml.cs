/*
 * Code-behind for the filter and download window. It builds a FilterViewModel from the shared
 * FilterService and the selected object and makes it the DataContext. Closing is refused while a
 * run is in progress, and the user is offered its cancellation instead. Key and text filters keep
 * number boxes to digits. Rows of the column settings grid can be reordered by drag and drop. The
 * mouse-down, drag-over, drag-leave and drop handlers share _itemDragIndex and _oldDataGridRow,
 * highlight the hovered row through IsMousePositionWhenDragging, and end with MoveColumnItem.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base.Extensions;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using Valvofen.Client.MassUploadDownloadDocuments.ViewModels;
using Resources = Valvofen.Client.MassUploadDownloadDocuments.Properties.Resources;
using IDataObject = Ascon.Pilot.SDK.IDataObject;

namespace Valvofen.Client.MassUploadDownloadDocuments.Views
{
    public partial class FilterWindow
    {
        private readonly FilterViewModel _viewModel;

        /// <summary>
        /// Index of the row being dragged. It is null when no drag started in the grid, so DragOver
        /// and Drop ignore drags that came from elsewhere.
        /// </summary>
        private int? _itemDragIndex;
        /// <summary>
        /// Row currently highlighted as the drop target. It is used as the drop index when the drop
        /// lands outside any row.
        /// </summary>
        private DataGridRow _oldDataGridRow;

        public FilterWindow(FilterService filterService, IDataObject selectedObject)
        {
            InitializeComponent();
            _viewModel = new FilterViewModel(filterService, selectedObject);
            DataContext = _viewModel;
            Closing += OnClosing;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // When nothing is running, closing goes ahead normally.
            if (_viewModel.IsNotRunning)
            {
                return;
            }

            // Answering Yes only requests cancellation. In every case the close is cancelled
            // below, so the window stays open until a later close finds IsNotRunning.
            if (MessageBox.Show(Properties.Resources.MassDocumentDownload_ClosingConfirmation,
                    Properties.Resources.ToolbarItem_MassDocumentDownload,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                if (!_viewModel.CancellationTokenSource.IsCancellationRequested)
                {
                    _viewModel.CancellationTokenSource.Cancel();
                }
            }

            e.Cancel = true;
        }

        /// <summary>
        /// Blocks the Paste and Cut commands wherever this handler is attached, so text can only be
        /// entered through the filtered key and text input.
        /// </summary>
        private void CommandManager_OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command != ApplicationCommands.Paste && e.Command != ApplicationCommands.Cut)
            {
                return;
            }

            e.CanExecute = false;
            e.Handled = true;
        }

        /// <summary>
        /// Lets through digits, Backspace, Delete, the left and right arrows, and any key pressed
        /// while the modifier state is exactly one of Alt, Windows, Control or Shift. For example,
        /// Shift+A passes this check and is then rejected by the text-input filter. Ctrl+Shift+A is
        /// blocked here, because the combined modifiers equal none of the four.
        /// </summary>
        private void NumberTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = !(e.Key == Key.D0 || e.Key == Key.NumPad0 ||
                          e.Key == Key.D1 || e.Key == Key.NumPad1 ||
                          e.Key == Key.D2 || e.Key == Key.NumPad2 ||
                          e.Key == Key.D3 || e.Key == Key.NumPad3 ||
                          e.Key == Key.D4 || e.Key == Key.NumPad4 ||
                          e.Key == Key.D5 || e.Key == Key.NumPad5 ||
                          e.Key == Key.D6 || e.Key == Key.NumPad6 ||
                          e.Key == Key.D7 || e.Key == Key.NumPad7 ||
                          e.Key == Key.D8 || e.Key == Key.NumPad8 ||
                          e.Key == Key.D9 || e.Key == Key.NumPad9 ||
                          e.Key == Key.Back || e.Key == Key.Delete ||
                          e.Key == Key.Left || e.Key == Key.Right ||
                          e.KeyboardDevice.Modifiers == ModifierKeys.Alt ||
                          e.KeyboardDevice.Modifiers == ModifierKeys.Windows ||
                          e.KeyboardDevice.Modifiers == ModifierKeys.Control ||
                          e.KeyboardDevice.Modifiers == ModifierKeys.Shift);
        }

        private void NumberTextBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the last character of the composed text is tested. For example, "7" passes and
            // "x" is swallowed.
            e.Handled = !Char.IsDigit(e.Text[e.Text.Length - 1]);
        }

        private void ReferenceBookButtonEdit_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Swallows every key press, so this field cannot be typed into or edited from the
            // keyboard.
            e.Handled = true;
        }

        /// <summary>
        /// A drag starts only from a cell whose column header equals the attribute-name resource
        /// text. DoDragDrop does not return until the drag ends.
        /// </summary>
        private void ColumnSettingsDataGrid_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState != MouseButtonState.Pressed)
            {
                return;
            }

            var grid = (DataGrid)sender;
            var cell = VisualTreeHelper.HitTest(grid, e.GetPosition(grid))
                                       .VisualHit.GetParentOfType<DataGridCell>();

            if (cell != null && Properties.Resources.FilterWindow_Column_AttributeName.Equals(cell.Column.Header))
            {
                var row = cell.GetParentOfType<DataGridRow>();
                
                if (row != null)
                {
                    _itemDragIndex = row.GetIndex();
                    DragDrop.DoDragDrop(row, row, DragDropEffects.Move);
                }
            }
        }

        private void ColumnSettingsDataGrid_OnDrop(object sender, DragEventArgs e)
        {
            if (!_itemDragIndex.HasValue)
            {
                return;
            }

            var grid = (DataGrid)sender;
            var row = VisualTreeHelper.HitTest(grid, e.GetPosition(grid)).VisualHit.GetParentOfType<DataGridRow>();

            // Uses the row under the drop point, or else the last highlighted row when the drop
            // lands between or below rows.
            int? dropIndex = null;
            if (row != null)
            {
                dropIndex = row.GetIndex();
            }
            else if (_oldDataGridRow != null)
            {
                dropIndex = _oldDataGridRow.GetIndex();
            }

            // Dragging row 0 onto row 3 calls MoveColumnItem(0, 3), while dropping a row on itself
            // moves nothing.
            if (dropIndex.HasValue && dropIndex != _itemDragIndex)
            {
                if (_oldDataGridRow != null)
                {
                    ((ExcelColumnSettingsViewModel)_oldDataGridRow.Item).IsMousePositionWhenDragging = false;
                }

                _viewModel.MoveColumnItem(_itemDragIndex.Value, dropIndex.Value);
            }

            // Resets the drag, so later drops that did not start from a cell in this grid are
            // ignored.
            _itemDragIndex = null;
        }

        private void ColumnSettingsDataGrid_OnDragOver(object sender, DragEventArgs e)
        {
            if (!_itemDragIndex.HasValue)
            {
                return;
            }

            var grid = (DataGrid)sender;
            var row = VisualTreeHelper.HitTest(grid, e.GetPosition(grid))
                                      .VisualHit.GetParentOfType<DataGridRow>();

            // Outside any row the previous highlight is kept, which is what lets Drop fall back to
            // it.
            if (row == null)
            {
                return;
            }

            if (_oldDataGridRow != null)
            {
                ((ExcelColumnSettingsViewModel)_oldDataGridRow.Item).IsMousePositionWhenDragging = false;
            }

            _oldDataGridRow = null;

            // The dragged row itself is never highlighted, so hovering over it leaves no target.
            if (row.GetIndex() != _itemDragIndex)
            {
                _oldDataGridRow = row;
                ((ExcelColumnSettingsViewModel)_oldDataGridRow.Item).IsMousePositionWhenDragging = true;
            }
        }

        private void ColumnSettingsDataGrid_OnDragLeave(object sender, DragEventArgs e)
        {
            // Leaving the grid clears the highlight and forgets the target row.
            if (_itemDragIndex.HasValue && _oldDataGridRow != null)
            {
                ((ExcelColumnSettingsViewModel)_oldDataGridRow.Item).IsMousePositionWhenDragging = false;
                _oldDataGridRow = null;
            }
        }

        private void ValidationResultCallback(bool isValid, Guid id)
        {
            // Passes the validation result and its id on to the view model unchanged.
            _viewModel.ValidationResultCallback(isValid, id);
        }
    }
}
