/*
 * Provides raw byte sequences to type into a serial console. These are single keys (carriage
 * return, space) and ASCII command lines ending in a newline. The longest line chains, for each
 * image, a tftp load into RAM at 0x80000000 with a nand erase and write of a fixed flash range,
 * then resets.
 */
using System.Text;

namespace MELSAVEL.CSU3.FCT.Model
{
    internal class TerminalCommand
    {
        public static byte[] Enter()
        {
            // Carriage return, byte 13.
            return new byte[] { 13 };
        }

        public static byte[] TftpDownload()
        {
            // Semicolons join every step into one line ended by a single newline. For example, the
            // fourth image is erased and written as 0x00A00000 bytes from flash offset 0x00400000.
            return StringToAsciiBytes("tftp 0x80000000 MLO;" +
                "nand erase 0x00000000 0x00080000;" +
                "nand write 0x80000000 0x00000000 0x00080000;" +
                "tftp 0x80000000 u-boot.img;" +
                "nand erase 0x00080000 0x00100000;" +
                "nand write 0x80000000 0x00080000 0x00100000;" +
                "tftp 0x80000000 am335x-evm.dtb;" +
                "nand erase 0x00300000 0x00080000;" +
                "nand write 0x80000000 0x00300000 0x00080000;" +
                "tftp 0x80000000 zimage;" +
                "nand erase 0x00400000 0x00A00000;" + 
                "nand write 0x80000000 0x00400000 0x00A00000;" +
                "tftp 0x80000000 ramdisk.gz;" +
                "nand erase 0x03000000 0x03000000;" +
                "nand write 0x80000000 0x03000000 0x03000000;" +
                "tftp 0x80000000 FactoryConfig.bin;" +
                "nand erase 0x09C00000 0x00600000;" +
                "nand write 0x80000000 0x09C00000 0x00600000;" +
                "reset;\n");
        }

        public static byte[] EraseMemory()
        {
            // Erases the whole NAND chip, not a range.
            return StringToAsciiBytes("nand erase.chip\n");
        }

        public static byte[] Reset()
        {
            return StringToAsciiBytes("reset\n");
        }

        public static byte[] Space()
        {
            // Space, byte 32.
            return new byte[] { 32 };
        }

        private static byte[] StringToAsciiBytes(string text)
        {
            // Any non-ASCII character becomes '?'.
            return Encoding.ASCII.GetBytes(text);
        }
    }
}
