/*
 * Concrete main window: after InitializeComponent it attaches file history to menuItemFileHistory,
 * then runs Initialize, which adds the base bindings and, whenever a document opens, selects the
 * first category when any exist.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Branetor.Wpf.Application;
using HyperMutus.Data;

namespace HyperMutus.TimeShock
{
	/// <summary>
	/// SimpleWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class SimpleWindow : HyperMutus.TimeShock.Controller
	{
		public SimpleWindow()
		{
			this.InitializeComponent();

			this.FileHistoryShortcutSeparator = null;
			this.FileHistoryShortcutParent = this.menuItemFileHistory;

			Initialize();
		}

		protected override void Initialize()
		{
			base.Initialize();

			this.Document.Opened += this.Document_Opened;
		}

		void Document_Opened(object sender, EventArgs e)
		{
			if (this.comboBoxCategory.Items.Count > 0) this.comboBoxCategory.SelectedIndex = 0;
		}
	}
}
