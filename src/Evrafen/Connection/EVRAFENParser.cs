/*
 * Builds records from a byte stream, one byte per Process call, through a step machine. Process
 * returns -1 while a frame is still open and 1 when the closing ETX completes one. It returns 0
 * when a frame is dropped, either because its length exceeds Portal.MAX_BUFFER or because ETX is
 * missing. Every outcome other than -1 resets the machine to look for STX. RecordComplete is true
 * only until the next Process call, and Format builds the outgoing frame from an id-first record.
 */
namespace Evrafen.Connection
{
    /// <summary>
    /// Frames records: 0x02, the id, the data's length (2 bytes, low first), the data, 0x03.
    /// </summary>
    public class EVRAFENParser : IParser
    {
        public const byte STX = 0x02;
        public const byte ETX = 0x03;

        // Position in the frame: 0 waits for STX, 1 the id, 2 and 3 the length, 4 the data, 5 ETX.
        int Step;
        uint Count;
        bool Complete;

        public byte RecordID { get; set; }
        public uint RecordLength { get; set; }
        public byte[] RecordData { get; set; }
        public byte[] RecordOut { get; set; }
        public uint RecordOutLength { get; set; }

        public EVRAFENParser()
        {
            Reset();
        }

        public void Reset()
        {
            Step = 0;
            Count = 0;
            Complete = false;
        }

        public int Process(byte data)
        {
            // Cleared on each byte, so RecordComplete holds only for the byte that closed the
            // frame.
            Complete = false;
            switch (Step)
            {
                case 0:
                    if (data == STX)
                        Step = 1;
                    break;
                case 1:
                    RecordID = data;
                    Step = 2;
                    break;
                case 2:
                    RecordLength = data;
                    Step = 3;
                    break;
                case 3:
                    // The low byte comes first: bytes 0x05 then 0x01 give 0x105 = 261.
                    RecordLength += (uint)data << 8;
                    // An oversized frame is dropped before any buffer is allocated. Its remaining
                    // bytes are then skipped until an STX turns up.
                    if (RecordLength > Portal.MAX_BUFFER)
                    {
                        Reset();
                        return 0;
                    }
                    RecordData = new byte[RecordLength];
                    Count = 0;
                    // A zero-length record skips the data step, and RecordData is left as an empty
                    // array.
                    Step = RecordLength > 0 ? 4 : 5;
                    break;
                case 4:
                    RecordData[Count++] = data;
                    if (Count == RecordLength)
                        Step = 5;
                    break;
                default:
                    // The machine resets before the check, so whatever this byte is, the next byte
                    // is looked at for STX. A byte other than ETX here discards the record and is
                    // not itself taken as STX.
                    Reset();
                    if (data != ETX)
                        return 0;
                    Complete = true;
                    return 1;
            }
            return -1;
        }

        public bool RecordComplete()
        {
            return Complete;
        }

        /// <summary>
        /// inrec[0] is the id and inrec[1] to inrec[inlen - 1] the data.
        /// </summary>
        public void Format(byte[] inrec, uint inlen)
        {
            // inlen must be at least 1, because the id is in the count. For inrec { 0x11 } and
            // inlen 1 the frame is { 0x02, 0x11, 0x00, 0x00, 0x03 }, 5 bytes.
            uint length = inlen - 1;
            byte[] frame = new byte[inlen + 4];
            frame[0] = STX;
            frame[1] = inrec[0];
            Toolbox.ToBytes((ushort)length, ref frame, 2);
            System.Buffer.BlockCopy(inrec, 1, frame, 4, (int)length);
            frame[inlen + 3] = ETX;
            RecordOut = frame;
            RecordOutLength = inlen + 4;
        }
    }
}
