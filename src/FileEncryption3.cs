/*
 * Scrambles or restores a file by inverting every bit of its first 2048 bytes in place, leaving
 * the rest untouched. Since XOR with 255 undoes itself, applying either method twice gives back
 * the original bytes. XorFile works on a copy made by CopyFile, XorCurrentFile on the given file
 * itself; both return 0 with an empty errMsg on success and -1 with the exception message on
 * failure.
 */
using System.IO;
using System;

public static class FileEncryption3
{

    //----------------------------------------
    //  通过xor对2048个byte进行异或运算
    //----------------------------------------
    public static int XorFile(String inputFile, String outputFile, out String errMsg)
    {
        try
        {
            errMsg = "";
            // The copy is made first so the source stays untouched; an existing output file is
            // overwritten because CopyFile uses FileMode.Create.
            CopyFile(inputFile, outputFile);

            int PAD_SIZE = 2048;
            byte[] padBuf = new byte[PAD_SIZE];

            using (FileStream fsHeader = new FileStream(outputFile, FileMode.Open, FileAccess.ReadWrite))
            {
                // len is the number of bytes actually read, at most 2048, so a 500-byte file gets
                // exactly 500 bytes flipped and is not extended; an empty file gives 0 and nothing
                // changes.
                int len = fsHeader.Read(padBuf, 0, PAD_SIZE);
                for(int i=0; i < len; i++)
                {
                    // e.g. 0x41 ^ 255 = 0xBE, and 0xBE ^ 255 = 0x41 again.
                    padBuf[i] = (byte)(padBuf[i] ^ 255);
                }

                // Seeking back to 0 makes the flipped bytes overwrite the header they came from
                // instead of landing after it.
                fsHeader.Seek(0, SeekOrigin.Begin);
                fsHeader.Write(padBuf, 0, len);
            }
            return 0;
        }
        catch(Exception ex)
        {
            errMsg = ex.Message;
            return -1;
        }

    }

    //----------------------------------------
    //  通过xor对2048个byte进行异或运算
    //----------------------------------------
    public static int XorCurrentFile(string inputFile, out string errMsg)
    {
        try
        {
            errMsg = "";

            int PAD_SIZE = 2048;
            byte[] padBuf = new byte[PAD_SIZE];

            using (FileStream fsHeader = new FileStream(inputFile, FileMode.Open, FileAccess.ReadWrite))
            {
                int len = fsHeader.Read(padBuf, 0, PAD_SIZE);
                for (int i = 0; i < len; i++)
                {
                    padBuf[i] = (byte)(padBuf[i] ^ 255);
                }

                fsHeader.Seek(0, SeekOrigin.Begin);
                fsHeader.Write(padBuf, 0, len);

            }
            return 0;
        }
        catch (Exception ex)
        {
            errMsg = ex.Message;
            return -1;
        }

    }

    public static void CopyFile(string sourcePath, string destinationPath)
    {
        // This two-argument FileStream constructor requests read-write access, so a missing or
        // read-only source throws; inside XorFile that exception becomes the -1 result.
        using (FileStream sourceStream = new FileStream(sourcePath, FileMode.Open))
        using (FileStream destinationStream = new FileStream(destinationPath, FileMode.Create))
        {
            sourceStream.CopyTo(destinationStream);
        }
    }

}
