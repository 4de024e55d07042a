// Stand-in for SPP.Aldente, the maker's MP3 tag library, which no registry serves. Only the
// members that this project calls; the tags are read and written by TagLibSharp.
using System.Globalization;
using TagLib.Id3v2;

namespace SPP.Aldente
{
	/// <summary>
	/// 曲のタグ情報です。
	/// </summary>
	public interface IID3Tag
	{
		string Title { get; set; }
		string Artist { get; set; }
		/// <summary>
		/// サビの位置（秒）です。
		/// </summary>
		decimal SabiPos { get; set; }
	}

	/// <summary>
	/// ID3v2.3 のタグ情報です。
	/// </summary>
	public class ID3v23Tag : IID3Tag
	{
		public string Title { get; set; }
		public string Artist { get; set; }
		public decimal SabiPos { get; set; }
	}

	/// <summary>
	/// MP3 ファイルの ID3v2 タグを読み書きします。
	/// </summary>
	public static class AldenteMP3TagAccessor
	{
		/// <summary>
		/// The chorus position is kept in an ID3v2 user text (TXXX) frame with this description.
		/// </summary>
		const string SABIPOS_DESCRIPTION = "SabiPos";

		/// <summary>
		/// ファイルのタグを読み込みます。ID3v2 タグがなければ null を返します。
		/// </summary>
		public static IID3Tag ReadFile(string fileName)
		{
			using (var file = TagLib.File.Create(fileName))
			{
				var tag = (TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2, false);
				if (tag == null)
				{
					return null;
				}
				var sabiFrame = UserTextInformationFrame.Get(tag, SABIPOS_DESCRIPTION, false);
				decimal sabiPos;
				if (sabiFrame == null || sabiFrame.Text.Length == 0
					|| !decimal.TryParse(sabiFrame.Text[0], NumberStyles.Number, CultureInfo.InvariantCulture, out sabiPos))
				{
					sabiPos = 0.0M;
				}
				return new ID3v23Tag { Title = tag.Title ?? string.Empty, Artist = tag.JoinedPerformers ?? string.Empty, SabiPos = sabiPos };
			}
		}

		/// <summary>
		/// ファイルのタグを ID3v2.3 で書き換えます。
		/// </summary>
		public static void UpdateInfo(string fileName, IID3Tag info)
		{
			using (var file = TagLib.File.Create(fileName))
			{
				var tag = (TagLib.Id3v2.Tag)file.GetTag(TagLib.TagTypes.Id3v2, true);
				tag.Version = 3;
				tag.Title = info.Title;
				tag.Performers = string.IsNullOrEmpty(info.Artist) ? new string[0] : new[] { info.Artist };
				UserTextInformationFrame.Get(tag, SABIPOS_DESCRIPTION, true).Text =
					new[] { info.SabiPos.ToString(CultureInfo.InvariantCulture) };
				file.Save();
			}
		}
	}
}
