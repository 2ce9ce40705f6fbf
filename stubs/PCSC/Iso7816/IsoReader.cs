// Stand-in for pcsc-sharp (PCSC.Iso7816): sends command APDUs over a connected reader and
// follows the card: 61xx fetches the rest with GET RESPONSE, 6Cxx resends with Le = xx.
namespace PCSC.Iso7816
{
    public class IsoReader
    {
        private readonly ISCardReader reader;

        public SCardProtocol ActiveProtocol => reader.ActiveProtocol;

        /// <summary>
        /// The callers pass false and never dispose an IsoReader: the connection stays with the reader.
        /// </summary>
        public IsoReader(ISCardReader reader, bool disconnectReaderOnDispose)
        {
            this.reader = reader;
        }

        public Response Transmit(CommandApdu command)
        {
            var response = new Response();
            ResponseApdu answer = Send(command.ToArray(), command.Case);

            if (answer.SW1 == 0x6C)
            {
                // Wrong Le: the card names the right one, the command goes again with it.
                command.Le = answer.SW2;
                answer = Send(command.ToArray(), command.Case);
            }
            response.Add(answer);

            while (answer.SW1 == 0x61)
            {
                var getResponse = new CommandApdu(IsoCase.Case2Short, ActiveProtocol)
                {
                    CLA = command.CLA,
                    INS = (byte)InstructionCode.GetResponse,
                    Le = answer.SW2
                };
                answer = Send(getResponse.ToArray(), getResponse.Case);
                response.Add(answer);
            }
            return response;
        }

        private ResponseApdu Send(byte[] command, IsoCase isoCase)
        {
            byte[] buffer = new byte[65538];
            SCardError sc = reader.Transmit(SCardPCI.GetPci(ActiveProtocol), command, new SCardPCI(), ref buffer);
            if (sc != SCardError.Success) throw new PCSCException(sc);
            return new ResponseApdu(buffer, isoCase, ActiveProtocol);
        }
    }
}
