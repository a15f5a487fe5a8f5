/*
 * Stand-in (stubs/Configurators): the window of the selection-tool stand-ins. It lists products,
 * lets the user check one (or several) and edit the tool's values for each, and ends with OK or
 * Cancel. Without a person, an automatic answer (the tool's *_CHOOSE setting) picks the products
 * and values and presses the button once the window has been shown for a moment:
 *   "cancel", or a comma-separated list of  productId[:value1[:value2]]  (values in field order).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Configurators
{
	public class Field
	{
		public string Name, Label;
		public Func<Product, double> Default;
		public Field(string name, string label, Func<Product, double> def) { Name = name; Label = label; Default = def; }
	}

	public class ChooserForm : Form
	{
		private readonly ListView m_list = new ListView();
		private readonly TextBox[] m_boxes;
		private readonly Field[] m_fields;
		private readonly bool m_multi;
		private readonly Dictionary<Product, double[]> m_values = new Dictionary<Product, double[]>();
		private readonly Button m_ok = new Button(), m_cancel = new Button();
		private Product m_shown;
		private readonly List<Product> m_checked = new List<Product>();	// in the order they were checked

		/// <summary>The checked products with their values, in the order they were checked, after OK.</summary>
		public List<KeyValuePair<Product, double[]>> Chosen = new List<KeyValuePair<Product, double[]>>();

		public ChooserForm(string title, IList<Product> products, Field[] fields, bool multi, string okText, string auto)
		{
			Text = title;
			m_fields = fields;
			m_multi = multi;
			ClientSize = new Size(640, 400 + 28 * fields.Length);
			StartPosition = FormStartPosition.CenterScreen;

			m_list.View = View.Details;
			m_list.CheckBoxes = true;
			m_list.FullRowSelect = true;
			m_list.MultiSelect = false;
			m_list.HideSelection = false;
			m_list.SetBounds(8, 8, 624, 370);
			m_list.Columns.Add("Product", 150);
			m_list.Columns.Add("Description", 300);
			m_list.Columns.Add("Class", 160);
			foreach (Product p in products)
			{
				m_values[p] = fields.Select(f => f.Default(p)).ToArray();
				m_list.Items.Add(new ListViewItem(new[] { p.Id, p.Desc, p.ClassDesc + " (" + p.Class + ")" }) { Tag = p });
			}
			m_list.ItemChecked += (s, e) => {
				m_checked.Remove((Product)e.Item.Tag);
				if (e.Item.Checked) m_checked.Add((Product)e.Item.Tag);
				if (e.Item.Checked && !m_multi) foreach (ListViewItem i in m_list.CheckedItems) if (i != e.Item) i.Checked = false;
			};
			m_list.SelectedIndexChanged += (s, e) => showValues();
			Controls.Add(m_list);

			m_boxes = new TextBox[fields.Length];
			for (int i = 0; i < fields.Length; i++)
			{
				int k = i;
				Controls.Add(new Label { Text = fields[i].Label, Bounds = new Rectangle(8, 388 + 28 * i, 200, 22) });
				m_boxes[i] = new TextBox { Bounds = new Rectangle(212, 386 + 28 * i, 120, 22) };
				m_boxes[i].TextChanged += (s, e) => { double v; if (m_shown != null && Catalogue.TryNum(m_boxes[k].Text, out v)) m_values[m_shown][k] = v; };
				Controls.Add(m_boxes[i]);
			}

			m_ok.Text = okText;
			m_ok.SetBounds(452, ClientSize.Height - 34, 88, 26);
			m_ok.Click += (s, e) => ok();
			m_cancel.Text = "Cancel";
			m_cancel.SetBounds(544, ClientSize.Height - 34, 88, 26);
			m_cancel.Click += (s, e) => { DialogResult = DialogResult.Cancel; Close(); };
			Controls.Add(m_ok);
			Controls.Add(m_cancel);
			CancelButton = m_cancel;
			if (m_list.Items.Count > 0) m_list.Items[0].Selected = true;

			if (!string.IsNullOrEmpty(auto))
			{
				Timer t = new Timer { Interval = 700 };
				t.Tick += (s, e) => { t.Stop(); answer(auto); };
				Shown += (s, e) => t.Start();
			}
		}

		private void showValues()
		{
			m_shown = null;
			Product p = m_list.SelectedItems.Count > 0 ? (Product)m_list.SelectedItems[0].Tag : null;
			for (int i = 0; i < m_boxes.Length; i++)
				m_boxes[i].Text = p == null ? "" : Catalogue.Num(m_values[p][i]);
			m_shown = p;
		}

		private void ok()
		{
			Chosen = m_checked.Select(p => new KeyValuePair<Product, double[]>(p, m_values[p])).ToList();
			if (Chosen.Count == 0)
			{
				MessageBox.Show(this, "Check a product first.", Text);
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>Answers as a person would: checks the named products, types their values, presses the button.</summary>
		private void answer(string auto)
		{
			if (auto.Trim().Equals("cancel", StringComparison.OrdinalIgnoreCase))
			{
				m_cancel.PerformClick();
				return;
			}
			foreach (string one in auto.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = one.Trim().Split(':');
				ListViewItem item = m_list.Items.Cast<ListViewItem>().FirstOrDefault(i => ((Product)i.Tag).Id == parts[0] || ((Product)i.Tag).Code == parts[0]);
				if (item == null)
				{
					Console.Error.WriteLine(Text + ": no product " + parts[0] + " to choose; cancelled");
					m_cancel.PerformClick();
					return;
				}
				item.Checked = true;
				item.Selected = true;
				showValues();
				for (int i = 1; i < parts.Length && i <= m_boxes.Length; i++)
					if (parts[i] != "") m_boxes[i - 1].Text = parts[i];
			}
			m_ok.PerformClick();
		}
	}
}
