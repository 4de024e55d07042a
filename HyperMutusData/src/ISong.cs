/*
 * Declares the song data: title, artist, file name and a decimal SabiPos.
 */
namespace HyperMutus.Data
{
	/// <summary>
	/// 曲が持つ情報をまとめたインターフェイスです。
	/// </summary>
	public interface ISong
	{
		string Title { get; set; }
		string Artist { get; set; }
		string FileName { get; set; }
		decimal SabiPos { get; set; }
	}
}
