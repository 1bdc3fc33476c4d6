// 替身：ComponentOne 的 C1FlexGrid 表格控件（任何包源都没有提供）。
// 只有本项目调用的成员，由 WinForms 的 DataGridView 真正显示各行；
// 第 0 行是固定的表头行，数据行从第 1 行开始。

using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    /// <summary>
    /// C1FlexGrid 表格的替身
    /// </summary>
    public class C1FlexGrid : DataGridView
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public C1FlexGrid()
        {
            AllowUserToAddRows = false;
            RowHeadersVisible = false;
            Rows = new RowCollection(this);
        }

        /// <summary>
        /// 列定义，格式如 Columns:0{...}\t1{Name:"FileGuid";Caption:"文件";Width:80;Visible:False;}
        /// </summary>
        public string ColumnInfo
        {
            set
            {
                Columns.Clear();
                // Only entries numbered 1 and up become columns, and only the Name, Caption, Width
                // and Visible keys are read; the real C1FlexGrid also applies the column 0 entry
                // and its other keys.
                foreach (Match col in Regex.Matches(value, @"([1-9]\d*)\{([^}]*)\}"))
                {
                    DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
                    foreach (Match item in Regex.Matches(col.Groups[2].Value, "(\\w+):\"?([^\";]*)\"?;"))
                    {
                        string val = item.Groups[2].Value;
                        switch (item.Groups[1].Value)
                        {
                            case "Name": column.Name = val; break;
                            case "Caption": column.HeaderText = val; break;
                            case "Width": column.Width = int.Parse(val); break;
                            case "Visible": column.Visible = bool.Parse(val); break;
                        }
                    }
                    Columns.Add(column);
                }
            }
        }

        /// <summary>
        /// 是否允许编辑
        /// </summary>
        public bool AllowEditing
        {
            // Write-only here, while AllowEditing in C1FlexGrid can also be read.
            set { ReadOnly = !value; }
        }

        /// <summary>
        /// 行集合（含第 0 行表头）
        /// </summary>
        public new RowCollection Rows { get; private set; }

        /// <summary>
        /// 按行号和列名读写单元格
        /// </summary>
        public object this[int row, string columnName]
        {
            get { return base.Rows[row - 1].Cells[columnName].Value; }
            set { base.Rows[row - 1].Cells[columnName].Value = value; }
        }

        /// <summary>
        /// 行集合
        /// </summary>
        public class RowCollection
        {
            private readonly C1FlexGrid _grid;

            internal RowCollection(C1FlexGrid grid)
            {
                _grid = grid;
            }

            /// <summary>
            /// 行数，包括表头行
            /// </summary>
            public int Count
            {
                get { return ((DataGridView)_grid).Rows.Count + 1; }
                set
                {
                    DataGridViewRowCollection rows = ((DataGridView)_grid).Rows;
                    while (rows.Count > value - 1) rows.RemoveAt(rows.Count - 1);
                    if (rows.Count < value - 1) rows.Add(value - 1 - rows.Count);
                }
            }

            /// <summary>
            /// 默认行高
            /// </summary>
            public int DefaultSize
            {
                set { _grid.RowTemplate.Height = value; }
            }
        }
    }
}
