/*
 * Holds the toolbar and grid-status icons as shared images, loaded from the project resources the
 * first time the class is used. Each property returns the same Image instance on every call, so
 * all of TFTPWindow's buttons and grid cells share one object per icon.
 */
using System.Drawing;
using System.Windows.Forms;
using Extensibility;
using EnvDTE;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace TFTP_Server
{
	#region Recursos
	/// <summary>
	/// Objeto de imágenes que contiene los iconos a usar en el interfaz
	/// </summary>
	public sealed class CommandBar
	{
		/// <summary>
		/// The private constructor leaves the class usable only through its static properties.
		/// </summary>
		private CommandBar() {}
		private static readonly Image delete = global::TFTP_Server.Properties.Resources.delete;
		private static readonly Image get_f = global::TFTP_Server.Properties.Resources.get_f;
		private static readonly Image transfer = global::TFTP_Server.Properties.Resources.transfer;
		private static readonly Image ok = global::TFTP_Server.Properties.Resources.ok;
		private static readonly Image error = global::TFTP_Server.Properties.Resources.error;
		private static readonly Image playr = global::TFTP_Server.Properties.Resources.playr;
		private static readonly Image settings = global::TFTP_Server.Properties.Resources.settings;
		/// <summary>
		/// None is a one-pixel blank bitmap made in code rather than loaded. It is the default
		/// image of both grids' status columns, so a row shows no icon until a status image is
		/// assigned.
		/// </summary>
		private static readonly Image none = new Bitmap(1, 1);
		private static readonly Image stopr = global::TFTP_Server.Properties.Resources.stopr;
		private static readonly Image remove = global::TFTP_Server.Properties.Resources.remove;
		private static readonly Image save = global::TFTP_Server.Properties.Resources.save;
		private static readonly Image wait = global::TFTP_Server.Properties.Resources.wait;
		
		public static Image Delete {get { return delete;}}
		public static Image Get_File {get { return get_f;}}
		public static Image Transfer {get { return transfer;}}
		public static Image OK {get { return ok;}}
		public static Image Error {get { return error;}}
		public static Image Play {get { return playr;}}
		public static Image Settings {get { return settings;}}
		public static Image None {get { return none;}}
		public static Image Stop {get { return stopr;}}
		public static Image Remove {get { return remove;}}
		public static Image Save {get { return save;}}
		public static Image Waiting {get { return wait;}}
	}
	#endregion
}
