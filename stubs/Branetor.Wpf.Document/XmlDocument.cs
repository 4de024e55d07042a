// Stand-in for Branetor.Wpf.Document.XmlDocument, the maker's XML document framework, which no
// registry serves. Only the members that this project calls, written from those callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;

namespace Branetor.Wpf.Document
{
	/// <summary>
	/// XDocumentを保持し、ファイルの読み書き・確認・操作履歴を扱うドキュメントの基底クラスです。
	/// </summary>
	public abstract class XmlDocument : INotifyPropertyChanged
	{
		/// <summary>
		/// Initialize is not called here: derived constructors build their ID managers after this one.
		/// </summary>
		protected XmlDocument(XDocument document)
		{
			this.Document = document;
		}

		public XDocument Document { get; private set; }

		/// <summary>
		/// 開いている（あるいは保存した）ファイルの名前です。
		/// </summary>
		public string FileName { get; private set; }

		public event PropertyChangedEventHandler PropertyChanged = delegate { };
		public event EventHandler Initialized = delegate { };
		public event EventHandler Opened = delegate { };

		protected void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// ドキュメントを空の状態に戻します。派生クラスは最後にこれを呼び出します。
		/// </summary>
		protected virtual void Initialize()
		{
			Initialized(this, EventArgs.Empty);
		}

		#region ファイル入出力

		protected abstract bool LoadDocument(string fileName);
		protected abstract bool SaveDocument(string fileName);

		/// <summary>
		/// ドキュメントを初期化してからファイルを開きます。
		/// </summary>
		public bool Open(string fileName)
		{
			Initialize();
			if (!LoadDocument(fileName))
			{
				return false;
			}
			this.FileName = fileName;
			ClearOperationHistory();
			NotifyPropertyChanged("FileName");
			Opened(this, EventArgs.Empty);
			return true;
		}

		/// <summary>
		/// 名前を付けて保存します。
		/// </summary>
		public bool SaveAs(string fileName)
		{
			if (!SaveDocument(fileName))
			{
				return false;
			}
			this.FileName = fileName;
			ClearOperationHistory();
			NotifyPropertyChanged("FileName");
			return true;
		}

		/// <summary>
		/// 旧形式などから変換して読み込んだかどうかです。
		/// </summary>
		public bool Converted { get; protected set; }

		XmlWriterSettings _writerSettings = new XmlWriterSettings();
		public XmlWriterSettings WriterSettings
		{
			get { return _writerSettings; }
			set { _writerSettings = value ?? new XmlWriterSettings(); }
		}

		#endregion

		#region 確認

		/// <summary>
		/// Asks the user a yes/no question; the window hands this in. Unset, every question is refused.
		/// </summary>
		public Func<string, bool> ConfirmMethod { get; set; }

		/// <summary>
		/// Asks the user a question about one of several items; unset, the whole run is aborted.
		/// </summary>
		public Func<string, ConfirmCollectivelyAnswer> ConfirmCollectivelyMethod { get; set; }

		protected bool Confirm(string message)
		{
			return ConfirmMethod != null && ConfirmMethod(message);
		}

		protected ConfirmCollectivelyAnswer ConfirmCollectively(string message)
		{
			return ConfirmCollectivelyMethod == null ? ConfirmCollectivelyAnswer.Abort : ConfirmCollectivelyMethod(message);
		}

		#endregion

		#region 操作履歴

		readonly List<IOperationCache> _operationHistory = new List<IOperationCache>();

		/// <summary>
		/// 履歴に残した操作の数です。変わるたびに PropertyChanged を発生させます。
		/// </summary>
		public int OperationCount { get { return _operationHistory.Count; } }

		/// <summary>
		/// Callers turn this off while they record one explicit entry for a change.
		/// </summary>
		public bool UseAutoSaveOperationHistory { get; set; } = true;

		public void AddOperationHistory(IOperationCache operation)
		{
			_operationHistory.Add(operation);
			NotifyPropertyChanged("OperationCount");
		}

		public void ClearOperationHistory()
		{
			_operationHistory.Clear();
			NotifyPropertyChanged("OperationCount");
		}

		#endregion
	}
}
