namespace ObroLor.Core.Communication
{
    public abstract class PacketSession : Session
    {
        /// <summary>
        /// Two-byte size prefix read by BitConverter, so in host byte order; the size includes
        /// these bytes.
        /// </summary>
        public static readonly int HeaderSize = 2;

        /// <summary>
        /// Returns bytes consumed by whole packets; a trailing partial packet is left for a later
        /// call. Example: 10 bytes holding sizes 4 and 8 gives one packet and returns 4.
        /// </summary>
        public sealed override int OnRecv(ArraySegment<byte> buffer)
        {
            int processLen = 0;
            int packetCount = 0;

            while (true)
            {
                // 최소한 헤더는 파싱할 수 있는지 확인
                if (buffer.Count < HeaderSize)
                    break;

                // 패킷이 완전체로 도착했는지 확인
                ushort dataSize = BitConverter.ToUInt16(buffer.Array, buffer.Offset);
                // The size counts the header, so a smaller one is broken framing: the session closes.
                if (dataSize < HeaderSize)
                    throw new InvalidDataException($"Packet size {dataSize} is smaller than the header");
                if (buffer.Count < dataSize)
                    break;

                //패킷 조립가능
                OnRecvPacket(new ArraySegment<byte>(buffer.Array, buffer.Offset, dataSize));
                packetCount++;
                
                processLen = processLen + dataSize;

                buffer = new ArraySegment<byte>(buffer.Array, buffer.Offset + dataSize, buffer.Count - dataSize);
            }
            return processLen;
        }

        /// <summary>
        /// Receives exactly one packet, header included.
        /// </summary>
        public abstract void OnRecvPacket(ArraySegment<byte> buffer);
    }
}
