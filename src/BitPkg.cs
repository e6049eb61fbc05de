using System;

public class BitPkg
{
    // shift directions
    public const short BP_LEFT = 0;
    public const short BP_RIGHT = 1;

    // mask class
    private class MASK
    {
        public ushort byt;
        public byte bit;
    }

    // sci structure
    public class SCIPKG
    {
        public bool marked;			// current pkg is marked?
        public short ctr, rate, bytes;	// sci extraction valiables
    }

    // data vars
    public ushort length;		    // length of buffer
    public bool ValidData;          // is data bounded by buffer?
    public byte[] buffer = new byte[2048];	// bit buffer
    MASK mask = new MASK();		    // pointers into buffer
    public SCIPKG SCI = new SCIPKG();

    // constructor
    // copy data into internal variable buffer, set mask accordingly
    public BitPkg(byte[] data, ushort num_bytes, short mask_start)
    {
        // An oversized input leaves ValidData false, length 0 and the mask at byte 0 with no bit
        // selected.
        ValidData = true;
        if (num_bytes > 0)
        {
            // bounds check
            if(num_bytes < 2048)
            {
                Buffer.BlockCopy(data, 0, buffer, 0, num_bytes);
            }
            else
            {
                // data length exceeds the max limit
                length = 0;
                ValidData = false;
            }
        }
        else
        {
            // blank out the buffer
            for (int i = 0; i < 2048; i++)
            {
                Buffer.SetByte(buffer, i, 0);
            }
        }
        if(ValidData) // only set the mask if we have valid data
        {
            if (mask_start == 0)
            {
                mask.byt = 0; mask.bit = 0x80;
            }
            else
            {
                // A nonzero mask_start points at the lowest bit of the byte just past the data,
                // ready for stepping left.
                mask.byt = num_bytes; mask.bit = 00001;
            }
            length = num_bytes;
        }
    }

    // shift left or right 1 bit in buffer
    public short Shift(short direction)
    {  
        short r = 0;

        switch (direction)
        {
            case BP_LEFT:	/* shift left */
                // Stepping left from 0x80 overflows to zero, which moves to bit 0x01 of the
                // previous byte.
                mask.bit = (byte)(mask.bit << 1);
                if (mask.bit == 0)
                {
                    mask.byt--;
                    mask.bit = 00001;
                    // After wrapping, the byte index is kept at 1 or above.
                    if (mask.byt == 0)
                        mask.byt = 1;
                }
                break;

            case BP_RIGHT:	/* shift right */
                mask.bit = (byte)(mask.bit >> 1);
                if (mask.bit == 0)
                {
                    mask.byt++;
                    mask.bit = 0x80;
                    // The byte index is held at 2047, the last buffer byte.
                    if (mask.byt >= 2048)
                        mask.byt--;
                }
                break;

            default:	/* error! user passed incorrect shift direction */
                r = -1;
                break;
        }
        return r;
    }
    
    // get the byte value at the current mask
    private ushort GetByteValue()
    {
        ushort b, c;
        ushort d = 0;
        byte x = mask.bit;

        // This reads mask.byt + 1, so the mask must not sit on the last buffer byte.
        b = (ushort)(buffer[mask.byt] * 256 + buffer[(int)(mask.byt + 1)]);
        
        // d is the bit's distance from the low end plus one: 0x80 gives 1, 0x01 gives 8.
        while (x != 0)
        {
            d++;
            x <<= 1;
        }

        c = RotateLeft(b, d);	        // byte rotation

        // The high byte after rotation, times 8; e.g. a high byte of 3 gives 24.
        return (ushort)((c / 256) * 8);	// return shift value
    }

    public void SetMask(ushort byt, byte bit)
    {
        mask.byt = byt; mask.bit = bit;
    }

    private ushort BitsRight()
    {
        // Whole bits in data bytes after the current one; negative when the mask is past length,
        // giving 0.
        short c = (short)((length - (mask.byt + 1)) * 8);
        byte x = mask.bit;

        if (c < 0)
            return 0;

        ushort d = 0;
        // Adds the current bit and those below it: e.g. length 10, byte 2, bit 0x80 gives 56 + 8 =
        // 64.
        while (x != 0)
        {
            d++;
            x >>= 1;
        }

        return (ushort)(c + d);	// return shift value
    }

    // check the value of the current bit pointed to by the mask
    public bool CurrentBit()
    {
        if ((buffer[mask.byt] & mask.bit) != 0)
            return true;
        
        return false;    
    }

    public void SetBit()
    {
        buffer[mask.byt] = (byte)(buffer[mask.byt] | mask.bit);
    }

    bool Next_SCI_Bit()
    {
        byte ctr = 0;

        // Only every SCI.bytes-th byte is checked; if none has its top bit set, the mask is left
        // unchanged.
        for (ushort i = mask.byt; i < length; i += (ushort)SCI.bytes)
        {
            ctr = (byte)(buffer[i] & 0x80);
            if (ctr != 0)
            {
                SetMask(i, 0x80);
                break;
            }
        }

        if (ctr != 0)
            return true;
        
        return false;
    }

    void Strip_SCI_And_Move(ref BitPkg to, ref BitPkg from, ushort numbits)
    {
        byte bit;			/* bit from input */

        for (int i = 1; i <= numbits; i++)
        {
            // The source steps before reading, so the bit under its mask on entry is never copied.
            from.Shift(BP_RIGHT);		/* move forward one bit in original */
           
            // Every rate-th source bit is dropped, and i-- makes numbits count only copied bits.
            if (from.SCI.ctr == from.SCI.rate)
            {
                from.SCI.ctr = 1;
                i--;	/* if sci counter == sci rate, skip this bit
                   and do another iteration */
           }
            else
            {
                from.SCI.ctr++;
                /* if this bit is not to be skipped,
                 * or the sci counter is not set yet
                 */
                /* copy bit from original to new buffer */
                bit = (byte)(from.CurrentBit() ? 1 : 0);
                if (bit != 0)
                {
                    // Only ones are written, so the target bits must start cleared.
                    to.SetBit();
                }
                to.Shift(BP_RIGHT);		/* forward one bit in new buffer */
            }
        }
    }


    // rotate left the bits in question
    ushort RotateLeft(ushort source, ushort bits)
    {
        bool last_bit = false;

        for (int i = 0; i < bits; i++)
        {
            last_bit = ((source & 0x8000) != 0) ? true : false;	/* get last bit (bit 15) */

            // Doubling a ushort drops bit 15, which the next line puts back as bit 0.
            source *= 2;			/* rotate through bits (fast way) */
            
            if (last_bit)
                source += 1;
        }

        return source;
    }
}
