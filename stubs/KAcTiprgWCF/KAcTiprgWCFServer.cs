// Plain stand-in for the back-end server: a small net.tcp server on loopback that speaks .NET
// Message Framing (duplex, sized envelopes) with the binary session encoding, and dispatches each
// request to a KAcTiprgWCFService, one a connection, by reflection over the contract.
namespace KAcTiprgWCF
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using KAcTiprgBD.ServiceReference;

    public class KAcTiprgWCFServer
    {
        private static readonly Type[] KnownTypes = new[] { typeof(object[]) };
        private static readonly string Namespace = typeof(IKAcTiprgWCF).GetCustomAttribute<ServiceContractAttribute>().Namespace;
        private readonly TcpListener listener;
        private readonly string service;
        private readonly int idleSeconds;

        /// <summary>
        /// Rows and last parameters of each provider, shared by every session.
        /// </summary>
        public readonly Dictionary<string, List<object>> Rows = new Dictionary<string, List<object>>();
        public readonly Dictionary<string, object> Params = new Dictionary<string, object>();

        /// <summary>
        /// Arguments of the last call of each operation, by operation name.
        /// </summary>
        public readonly ConcurrentDictionary<string, object[]> LastCalls = new ConcurrentDictionary<string, object[]>();

        public KAcTiprgWCFServer(int port, string service, int idleSeconds)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            this.service = service;
            this.idleSeconds = idleSeconds;
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                // A connection idle for idleSeconds is dropped, as a service's receive timeout does.
                client.ReceiveTimeout = idleSeconds * 1000;
                BinaryReader reader = new BinaryReader(client.GetStream());
                BinaryWriter writer = new BinaryWriter(client.GetStream());
                try
                {
                    if (Preamble(reader, writer))
                        Session(reader, writer);
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Reads the preamble records up to Preamble End and answers Ack, or a Fault when the via
        /// names another service.
        /// </summary>
        private bool Preamble(BinaryReader reader, BinaryWriter writer)
        {
            string via = "";
            for (byte record = reader.ReadByte(); record != 0x0C; record = reader.ReadByte())
            {
                // Version carries two bytes, Via a sized string, Mode and Known Encoding one byte.
                if (record == 0x00)
                    reader.ReadBytes(2);
                else if (record == 0x02)
                    via = reader.ReadString();
                else
                    reader.ReadByte();
            }
            bool found = via.Substring(via.LastIndexOf('/') + 1) == service;
            if (found)
                writer.Write((byte)0x0B);
            else
            {
                writer.Write((byte)0x08);
                writer.Write("http://schemas.microsoft.com/ws/2006/05/framing/faults/EndpointNotFound");
            }
            writer.Flush();
            return found;
        }

        /// <summary>
        /// Answers each Sized Envelope with one, until End, which is answered with End.
        /// </summary>
        private void Session(BinaryReader reader, BinaryWriter writer)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            KAcTiprgWCFService session = new KAcTiprgWCFService(this);
            for (byte record = reader.ReadByte(); record == 0x06; record = reader.ReadByte())
            {
                byte[] data = reader.ReadBytes(reader.Read7BitEncodedInt());
                Message request = encoder.ReadMessage(new ArraySegment<byte>(data), buffers, encoder.ContentType);
                Message reply = Dispatch(session, request, encoder.MessageVersion);
                reply.Headers.RelatesTo = request.Headers.MessageId;
                ArraySegment<byte> envelope = encoder.WriteMessage(reply, int.MaxValue, buffers);
                writer.Write((byte)0x06);
                writer.Write7BitEncodedInt(envelope.Count);
                writer.Write(envelope.Array, envelope.Offset, envelope.Count);
                writer.Flush();
            }
            writer.Write((byte)0x07);
            writer.Flush();
        }

        private Message Dispatch(KAcTiprgWCFService session, Message request, MessageVersion version)
        {
            MethodInfo method = typeof(IKAcTiprgWCF).GetMethods().First(m => m.GetCustomAttribute<OperationContractAttribute>().Action == request.Headers.Action);
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Namespace);
            for (int i = 0; i < parameters.Length; i++)
            {
                if (!parameters[i].IsOut)
                    args[i] = Serializer(parameters[i].ParameterType, parameters[i].Name).ReadObject(body);
            }
            LastCalls[method.Name] = (object[])args.Clone();
            Console.WriteLine(method.Name + Format(args));
            object result;
            try
            {
                if (session.User == null && method.Name != nameof(IKAcTiprgWCF.ProgramLogin))
                    throw new InvalidOperationException("Sesion no iniciada");
                lock (Rows)
                {
                    result = method.Invoke(session, args);
                }
            }
            catch (Exception ex)
            {
                string text = (ex.InnerException ?? ex).Message;
                return Message.CreateMessage(version, FaultCode.CreateSenderFaultCode(null), text, "http://www.w3.org/2005/08/addressing/soap/fault");
            }
            MemoryStream stream = new MemoryStream();
            using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(stream, Encoding.UTF8, false))
            {
                writer.WriteStartElement(method.Name + "Response", Namespace);
                if (method.ReturnType != typeof(void))
                    Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].ParameterType.IsByRef)
                        Serializer(parameters[i].ParameterType, parameters[i].Name).WriteObject(writer, args[i]);
                }
                writer.WriteEndElement();
            }
            string replyAction = method.GetCustomAttribute<OperationContractAttribute>().ReplyAction;
            return Message.CreateMessage(version, replyAction, XmlDictionaryReader.CreateTextReader(stream.ToArray(), XmlDictionaryReaderQuotas.Max));
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Namespace, KnownTypes);
        }

        private static string Format(object value)
        {
            object[] items = value as object[];
            return items == null ? Convert.ToString(value) : "(" + string.Join(", ", items.Select(Format)) + ")";
        }
    }
}
