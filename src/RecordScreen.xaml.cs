/*
 * Shows high-score tables from App.AppRecordsTable in a grid that ignores mouse and keyboard
 * input. DisplayLevel lists both the multiplication and division tables for one level. DisplayLast
 * shows a single table and highlights one row, such as a record just added.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Mul
{
    public partial class RecordScreen : UserControl
    {
        private RecordItemList _records;

        public RecordItemList Records
        {
            get { return _records; }
            set { _records = value; }
        }

        public RecordScreen()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Rows are copied in table order. The selected argument is the index of the row to
        /// highlight; -1, or any index past the end, highlights nothing.
        /// </summary>
        private void AddTable(GameType gt, int level, int selected)
        {
            List<RecordItem> tab = App.AppRecordsTable.AllRecords.TabAllRecords[gt].TabLevels[level].TabItems;
            for (int i = 0; i < tab.Count; i++)
            {
                GridRecords.Items.Add(tab[i]);
                if (i == selected)
                    GridRecords.SelectedIndex = i;
            }
        }
        public void DisplayLevel(int level)
        {
            GridRecords.Items.Clear();
            AddTable(GameType.GameMul, level, -1);
            AddTable(GameType.GameDiv, level, -1);
        }

        public void DisplayLast(GameType gt, int level, int position)
        {
            GridRecords.Items.Clear();
            AddTable(gt, level, position);
        }

        /// <summary>
        /// Swallowing the preview events stops the user from changing the selection.
        /// </summary>
        private void GridRecords_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void GridRecords_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}
