/*
 * Turns the first six characters of a string into a 12-symbol code printed in hyphenated groups of
 * four. Encrypt puts those characters in reverse order at the front of a byte buffer. Code_It
 * clocks the buffer's bits through a feedback shift register, whose register, taps and output mask
 * come from the constructor or Init, and packs the output bits. TranslateToReadableASCII reads the
 * packed bits back in 5-bit groups and maps each to a 32-symbol alphabet without I, O, 0 or 1.
 * Each call changes ShiftRegister, so calling Encrypt again on the same input gives another code
 * unless Init resets the register first.
 */
using System;
using System.Security.Cryptography;

public class License
{

    uint ShiftRegister;
    uint Taps;
    uint OutMask;
    
    public License()
    {

    }
    public License(uint sr, uint taps, uint outmask)
    {
        ShiftRegister = sr;
        Taps = taps;
        OutMask = outmask;
    }


    public string Encrypt(string s)
    {
        Byte[] b = new Byte[256];
        Byte[] ret = new Byte[256];
        ushort length;
        int i;

        for (i = 0; i < 256; i++)
        {
            Buffer.SetByte(ret, i, 0);
            Buffer.SetByte(b, i, 0);
        }
        char[] scl = new char[12];
        // Inputs shorter than six characters leave the buffer all zero. Each char is cast to byte,
        // keeping only its low 8 bits.
        if (s.Length >= 6)
        {
            scl = s.ToCharArray(0, 6);
            b[0] = (byte)scl[5];
            b[1] = (byte)scl[4];
            b[2] = (byte)scl[3];
            b[3] = (byte)scl[2];
            b[4] = (byte)scl[1];
            b[5] = (byte)scl[0];
        }

        //we only need 6 char, but 6 doubled is 12, time by 4
        length = 48;
        BitPkg bp = new BitPkg(b, length, 0);
        Code_It(bp, length, ref ret);
        return TranslateToReadableASCII(ret);
    }


    /// <summary>
    /// Runs 96 steps. The first step reads the current bit without advancing, and each later step
    /// advances BitPkg one bit first. Steps 1 to 35 only load the register. The 61 output bits from
    /// step 36 onward are packed least-significant bit first: step 36 goes to result[0] bit 0, step
    /// 43 to bit 7, and step 44 to result[1] bit 0.
    /// </summary>
    private void Code_It(BitPkg data, ushort length, ref Byte[] result)
    {
        bool NewBit, out_data;
        Byte older = 0, xx = 1;
        int repeat = 96;

        data.SetMask(0x00, 0x80);
        
        for (int i=1; i <= repeat; i++)
        {
            if (i!=1)
                data.Shift(1);
            NewBit = data.CurrentBit();
            out_data = Shift(NewBit);
            if (i >= 36)
            {
                if (out_data)
                    result[older] |= xx;
                if (xx == 0x80)
                {
                    older++;
                    xx = 1;
                }
                else
                {
                    xx *= 2;
                }
            }
        }   
    }

    private string TranslateToReadableASCII(Byte[] coded)
    {
        string scl = "";

        // Twelve 5-bit symbols use bits 0 to 59, and a hyphen follows the fourth and eighth
        // symbols, giving the form "ABCD-EFGH-JKLM".
        for (Int16 i = 0; i <= 11; ++i)
        {
            switch (PullCode(coded, i))
            {
                case 0:
                    scl += 'A';
                    break;
                case 1:
                    scl += 'B';
                    break;
                case 2:
                    scl += 'C';
                    break;
                case 3:
                    scl += 'D';
                    break;
                case 4:
                    scl += 'E';
                    break;
                case 5:
                    scl += 'F';
                    break;
                case 6:
                    scl += 'G';
                    break;
                case 7:
                    scl += 'H';
                    break;
                case 8:
                    scl += 'J';
                    break;
                case 9:
                    scl += 'K';
                    break;
                case 10:
                    scl += 'L';
                    break;
                case 11:
                    scl += 'M';
                    break;
                case 12:
                    scl += 'N';
                    break;
                case 13:
                    scl += 'P';
                    break;
                case 14:
                    scl += 'Q';
                    break;
                case 15:
                    scl += 'R';
                    break;
                case 16:
                    scl += 'S';
                    break;
                case 17:
                    scl += 'T';
                    break;
                case 18:
                    scl += 'U';
                    break;
                case 19:
                    scl += 'V';
                    break;
                case 20:
                    scl += 'W';
                    break;
                case 21:
                    scl += 'X';
                    break;
                case 22:
                    scl += 'Y';
                    break;
                case 23:
                    scl += 'Z';
                    break;
                case 24:
                    scl += '2';
                    break;
                case 25:
                    scl += '3';
                    break;
                case 26:
                    scl += '4';
                    break;
                case 27:
                    scl += '5';
                    break;
                case 28:
                    scl += '6';
                    break;
                case 29:
                    scl += '7';
                    break;
                case 30:
                    scl += '8';
                    break;
                case 31:
                    scl += '9';
                    break;
                default:
                    break;
            }
            if ((i == 3) || (i == 7))
            {
                scl += '-';
            }
        }
        return scl;
    }
    
    /// <summary>
    /// Symbol n starts at bit 5n. Two adjacent bytes are combined so a symbol can span a byte
    /// boundary. For index 3, bit 15 gives byte 1 and offset 7, so (coded[1] + 256 * coded[2])
    /// &gt;&gt; 7, masked to 5 bits, yields bits 15 to 19.
    /// </summary>
    private Byte PullCode(Byte[] coded, Int16 index)
    {
        ushort ret;
        Int16 str_ind = (Int16)(index * 5 / 8);
        Int16 off_ind = (Int16)(index * 5 % 8);
        ret = (ushort)(coded[str_ind] + (0x100 * coded[str_ind + 1]));
        return (Byte)((ret >> off_ind) & 0x1F);
    }

    public void Init(uint sr, uint taps, uint outmask)
    {

        ShiftRegister = sr;
        Taps = taps;
        OutMask = outmask;

    }

    /// <summary>
    /// Shifts the register left by one bit. The returned bit is true when any output-mask bit is
    /// clear after the shift. Temp_IO is true when any of those bits is set. When the input bit
    /// differs from Temp_IO, the taps are XORed into the register.
    /// </summary>
    private bool Shift(bool Input)
    {
        ShiftRegister <<= 1;

        bool NewFirstBit;
        if (((ShiftRegister & OutMask) ^ OutMask) != 0)
            NewFirstBit = true;
        else
            NewFirstBit = false;
        bool Temp_IO;
        if ((ShiftRegister & OutMask) != 0)
            Temp_IO = true;
        else
            Temp_IO = false;

        if (Input != Temp_IO)
            ShiftRegister ^= Taps;

        return NewFirstBit;

    }
    
}
