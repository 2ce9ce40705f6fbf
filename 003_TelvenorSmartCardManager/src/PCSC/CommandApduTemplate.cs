/*
 * Holds the fields of a short command APDU, and ToArray serializes them into a flat byte array:
 * CLA, instruction, P1, P2, the Le value in byte 4, then any extra bytes. The constructors differ
 * only in how those extra bytes are given: none, a single byte, or a hex string parsed with
 * SCUtils.FromHexString.
 */
using System;
using PCSC.Iso7816;
using Telvenor.SmartCardManager.Utils;

namespace Telvenor.SmartCardManager.PCSC
{
    public class CommandApduTemplate
    {
        public ClaHighPart CLA { get; }
        public InstructionCode Instruction { get; }

        public byte P1 { get; }

        public byte P2 { get; }

        public int Le { get; }

        public byte[] ExtendedData { get; }

        public CommandApduTemplate(ClaHighPart cla, InstructionCode instruction, byte p1, byte p2, int le)
        {
            CLA = cla;
            Instruction = instruction;
            P1 = p1;
            P2 = p2;
            Le = le;
        }

        public CommandApduTemplate(ClaHighPart cla, InstructionCode instruction, byte p1, byte p2)
        {
            CLA = cla;
            Instruction = instruction;
            P1 = p1;
            P2 = p2;
            // Without an Le argument, byte 4 of ToArray is 0.
            Le = 0;
        }

        public CommandApduTemplate(ClaHighPart cla, InstructionCode instruction, byte p1, byte p2, int le, byte extendedData)
        {
            CLA = cla;
            Instruction = instruction;
            P1 = p1;
            P2 = p2;
            Le = le;
            ExtendedData = new byte[1] { extendedData };
        }

        public CommandApduTemplate(ClaHighPart cla, InstructionCode instruction, byte p1, byte p2, int le, String strExtendedData)
        {
            CLA = cla;
            Instruction = instruction;
            P1 = p1;
            P2 = p2;
            Le = le;
            ExtendedData = SCUtils.FromHexString(strExtendedData);
        }

        /// <summary>
        /// With Le 2 and ExtendedData "AA BB" the result is CLA INS P1 P2 02 AA BB, so the Le value
        /// acts as the length byte of the appended data. With no extra bytes the array is 5 bytes
        /// long.
        /// </summary>
        public byte[] ToArray()
        {
            int dataLen = 5;

            if (ExtendedData != null)
                dataLen += ExtendedData.Length;

            byte[] data = new byte[dataLen];

            data[0] = (byte)CLA;
            data[1] = (byte)Instruction;
            data[2] = P1;
            data[3] = P2;
            // Convert.ToByte throws OverflowException below 0 or above 255, so Le must fit in one
            // byte here.
            data[4] = Convert.ToByte(Le);

            if (ExtendedData != null)
            {
                Array.Copy(ExtendedData, 0, data, 5, ExtendedData.Length);
            }

            return data;
        }
    }
}
