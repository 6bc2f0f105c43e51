// Stands in for the outside dmslib named-pipe messaging, on System.IO.Pipes: one text message per
// connection.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace dmslib
{
    public class NamedPipes
    {
        public delegate void LogMessage(string message);
        public delegate void NamedPipeMessage(string message);
        public event LogMessage logMessage;
        public event NamedPipeMessage PipeMessage;

        /// <summary>
        /// Starts maxNumberOfServerInstances background listeners on the pipe; each hands every message it
        /// receives to PipeMessage and waits for the next connection.
        /// </summary>
        public void Listen(string pipeName, int maxNumberOfServerInstances)
        {
            for (int i = 0; i < maxNumberOfServerInstances; i++)
            {
                Task.Run(async () =>
                {
                    while (true)
                    {
                        try
                        {
                            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, maxNumberOfServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                            {
                                await server.WaitForConnectionAsync();
                                string message = await new StreamReader(server).ReadToEndAsync();
                                PipeMessage?.Invoke(message);
                            }
                        }
                        catch (Exception ex)
                        {
                            logMessage?.Invoke("Pipe " + pipeName + ": " + ex.Message);
                            await Task.Delay(1000);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Writes the message to the pipe; false when no listener answers within timeout milliseconds.
        /// </summary>
        public bool Send(string message, string pipeName, int timeout)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
                {
                    client.Connect(timeout);
                    using (var writer = new StreamWriter(client))
                        writer.Write(message);
                }
                return true;
            }
            catch (Exception ex)
            {
                logMessage?.Invoke("Pipe " + pipeName + ": " + ex.Message);
                return false;
            }
        }
    }
}
