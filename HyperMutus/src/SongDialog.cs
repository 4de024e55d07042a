/*
 * Setting MySong shows that song through the data context and starts playing it through the base
 * class.
 */
using HyperMutus.Data;

namespace HyperMutus
{
	/// <summary>
	/// 1曲を再生するダイアログの基底クラスです。
	/// </summary>
	public class SongDialog : DialogWithSong
	{
		Song mySong;

		/// <summary>
		/// 再生する曲です。設定すると、その曲を表示して再生します。
		/// </summary>
		public Song MySong
		{
			get { return mySong; }
			set
			{
				mySong = value;
				this.DataContext = value;
				PlaySong(value);
			}
		}
	}
}
