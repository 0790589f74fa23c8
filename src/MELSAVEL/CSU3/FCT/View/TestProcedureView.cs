/*
 * Shows scripts in a three-column grid (name, content and an editable checkbox) and keeps a
 * name-keyed pool of the same scripts. Ticking a checkbox sets AllowExecute on the script whose
 * name is in that row's first cell, so the grid and the pool must agree on names. AddTestProcedure
 * skips names already present and appends rows in call order; GetTestProcedures returns the pool's
 * scripts as an array. The columns are built in code after the grid is created, replacing any the
 * grid already had.
 */
using MELSAVEL.CSU3.FCT.Controller.Script;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MELSAVEL.CSU3.FCT.View
{
    public class TestProcedureView : UserControl
    {
        /// <summary>
        /// Keyed by IScript.Name. The checkbox handler finds a script by the string in its row's
        /// first cell, so ToRowValues must put that name first.
        /// </summary>
        private Dictionary<string, IScript> _tpPool;
        private DataGridView gvTestProcedure;
        private System.ComponentModel.IContainer components = null;

        public TestProcedureView()
        {
            InitializeComponent();
            InitializeCustom();
        }

        private void InitializeCustom()
        {
            _tpPool = new Dictionary<string, IScript>();

            DataGridViewTextBoxColumn name = new DataGridViewTextBoxColumn();
            name.HeaderText = "Name";
            name.Width = 200;
            name.SortMode = DataGridViewColumnSortMode.NotSortable;
            name.ReadOnly = true;
            name.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            name.DefaultCellStyle.ForeColor = System.Drawing.Color.Gray;

            DataGridViewTextBoxColumn content = new DataGridViewTextBoxColumn();
            content.HeaderText = "Content";
            content.Width = 400;
            content.SortMode = DataGridViewColumnSortMode.NotSortable;
            content.ReadOnly = true;
            content.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            content.DefaultCellStyle.ForeColor = System.Drawing.Color.Gray;

            DataGridViewCheckBoxColumn action = new DataGridViewCheckBoxColumn();
            action.HeaderText = "Action";
            action.Width = 100;
            action.SortMode = DataGridViewColumnSortMode.NotSortable;
            // The only column the user can edit; its changes drive
            // GvTestProcedure_CellValueChanged.
            action.ReadOnly = false;
            action.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // Clears any existing columns so that the three columns below are the only ones.
            gvTestProcedure.Columns.Clear();
            gvTestProcedure.Columns.AddRange(new DataGridViewColumn[] { name, content, action });
            gvTestProcedure.AllowUserToAddRows = false;
            gvTestProcedure.AllowUserToDeleteRows = false;
            gvTestProcedure.AllowUserToResizeColumns = false;
            gvTestProcedure.AllowUserToResizeRows = false;
            gvTestProcedure.AllowUserToOrderColumns = false;
            gvTestProcedure.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            gvTestProcedure.MultiSelect = false;
            gvTestProcedure.ScrollBars = ScrollBars.Vertical;
            // Column indexes 0 to 2 follow this AddRange order, which the change handler relies
            // on.
            gvTestProcedure.CellValueChanged += GvTestProcedure_CellValueChanged;
        }

        public void AddTestProcedure(IScript tp)
        {
            // A second script with the same name is ignored and gets no row.
            if (!_tpPool.ContainsKey(tp.Name))
            {
                // Inserted before the pool grows, so the index equals the number of earlier rows;
                // for example, the third script lands at row 2.
                gvTestProcedure.Rows.Insert(_tpPool.Keys.Count, tp.ToRowValues());
                _tpPool.Add(tp.Name, tp);
            }
        }

        public IScript[] GetTestProcedures()
        {
            return _tpPool.Values.ToArray();
        }

        public void SelectTestProcedure(int index)
        {
            // Indexes at or beyond the row count are ignored. Under FullRowSelect, moving
            // CurrentCell highlights the whole row.
            if (index < gvTestProcedure.Rows.Count)
            {
                gvTestProcedure.CurrentCell = gvTestProcedure.Rows[index].Cells[0];
            }
        }

        private void GvTestProcedure_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (gvTestProcedure.Rows.Count > 0)
            {
                // Column 2 is the Action checkbox.
                if (e.ColumnIndex == 2)
                {
                    DataGridViewRow row = gvTestProcedure.Rows[e.RowIndex];
                    DataGridViewCell cellKey = row.Cells[0];
                    DataGridViewCell cellValue = row.Cells[2];

                    if (cellKey != null && cellValue != null)
                    {
                        string key = cellKey.Value as string;
                        bool value = (bool)cellValue.Value;

                        // A row whose name is not in the pool changes nothing.
                        if (_tpPool.ContainsKey(key))
                        {
                            _tpPool[key].AllowExecute = value;
                        }
                    }
                }
            }
        }

        private void GvTestProcedure_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Releases any components, then lets the base control dispose its children, such as the
        /// grid.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the grid at the control's full 772x243 size; InitializeCustom sets its columns
        /// and behaviour afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.gvTestProcedure = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.gvTestProcedure)).BeginInit();
            this.SuspendLayout();
            // 
            // gvTestProcedure
            // 
            this.gvTestProcedure.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gvTestProcedure.Location = new System.Drawing.Point(0, 0);
            this.gvTestProcedure.Name = "gvTestProcedure";
            this.gvTestProcedure.RowTemplate.Height = 24;
            this.gvTestProcedure.Size = new System.Drawing.Size(772, 243);
            this.gvTestProcedure.TabIndex = 5;
            // 
            // TestProcedureView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gvTestProcedure);
            this.Name = "TestProcedureView";
            this.Size = new System.Drawing.Size(772, 243);
            ((System.ComponentModel.ISupportInitialize)(this.gvTestProcedure)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
