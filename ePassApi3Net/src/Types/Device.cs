/*
 * Holds reader name constants, and the private constructor prevents instances.
 */
namespace Calrefen.EPass.Types
{
	public class Device
	{
		public const string PentaScanner = "PENTA_SCANNER_RFID_READER";
		public const string IconScanner = "ICON_SCANNER_RFID_READER";

		private Device()
		{
		}
	}
}
