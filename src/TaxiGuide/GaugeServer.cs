using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace BellaRia.TaxiGuide
{
    /// <summary>
    /// Hidden 1×1 minimized form that runs a TCP listener. It turns text received from a gauge into
    /// key codes queued on the input dialog.
    /// </summary>
    public class GaugeServer : UnmappedForm
    {
        private Socket listener;
        private Socket responseHandler;
        private bool _stopnow;
        private int tcpPort;
        private InputDialog inputDlg;
        /// <summary>
        /// Static, so it is shared by every instance. StartListening blocks on it between accepts.
        /// </summary>
        public static ManualResetEvent allDone = new ManualResetEvent(false);

        public GaugeServer(int portnumber, InputDialog inDlg)
        {
            InitializeComponent();
            tcpPort = portnumber;
            inputDlg = inDlg;

            Load += GaugeServer_Load;
            FormClosing += GaugeServer_FormClosing;
        }

        private void GaugeServer_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void GaugeServer_Load(object sender, EventArgs e)
        {
            _stopnow = false;
        }

        public void StopAndClose()
        {
            // Releases the accept loop. _stopnow is set before Close, so the accept callback
            // raised by closing returns before calling EndAccept.
            allDone.Set();
            if (listener != null)
            {
                _stopnow = true;
                listener.Close();
            }
        }

        public void Send(string response)
        {
            // Replies go to the connection that most recently delivered data. Before any data
            // arrives there is none.
            Send(responseHandler, response);
        }

        public void StartListening()
        {
            // Establish the local endpoint for the socket.  
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, tcpPort); ;

            // Create a TCP/IP socket.  
            listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Bind the socket to the local endpoint and listen for incoming connections.  
            try
            {
                listener.Bind(localEndPoint);
                listener.Listen(100);

                // Accept one gauge connection after another, so the gauge can connect again after
                // its panel window was closed, until the server is stopped.
                while (!_stopnow)
                {
                    // Reset before BeginAccept, so the wait below lasts until this accept's
                    // callback signals.
                    allDone.Reset();

                    // Start an asynchronous socket to listen for connections.  
                    listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);

                    // Wait until a connection is made before continuing.  
                    allDone.WaitOne();
                }
            }
            catch (Exception e)
            {
                // A bind or listen failure, for example a port already in use, still releases
                // anything waiting on allDone.
                allDone.Set();
                Console.WriteLine(e.ToString());
            }
        }

        public void AcceptCallback(IAsyncResult ar)
        {
            // Signal the main thread to continue.  
            try
            {
                // Signalled first, so the loop can post the next accept while this connection is
                // handled.
                allDone.Set();
                if (_stopnow)
                {
                    return;
                }

                // Get the socket that handles the client request.  
                Socket listener = (Socket)ar.AsyncState;
                Socket handler = listener.EndAccept(ar);

                // Create the state object.  
                StateObject state = new StateObject();
                state.workSocket = handler;
                // Each connection gets its own state object and buffer.
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
            }
            catch (Exception e)
            {
                allDone.Set();
                Console.WriteLine(e.ToString());
            }
        }

        public void ReadCallback(IAsyncResult ar)
        {
            try
            {
                String content = String.Empty;

                // Retrieve the state object and the handler socket  
                // from the asynchronous state object.  
                StateObject state = (StateObject)ar.AsyncState;
                // Remembered for Send, so later replies go to this connection.
                responseHandler = state.workSocket;
                if (_stopnow)
                {
                    // Once stopped, the connection and the hidden form are closed instead of
                    // reading further.
                    responseHandler.Shutdown(SocketShutdown.Both);
                    responseHandler.Close();
                    Close();
                    return;
                }
                // Read data from the client socket.   
                int bytesRead = responseHandler.EndReceive(ar);

                // Zero bytes means the peer closed the connection. No further receive is posted
                // for it.
                if (bytesRead > 0)
                {
                    // There  might be more data, so store the data received so far.  
                    state.sb.Append(Encoding.UTF8.GetString(state.buffer, 0, bytesRead));

                    // A complete key code consists of three colon-separated parts. Codes that
                    // arrived together are taken one after another; a part code waits for the rest.
                    content = state.sb.ToString();
                    Match match;
                    // Text before a match is dropped and each match becomes one code. Example:
                    // "A:65:1B:66" yields "A:65:1" and keeps "B:66" until the rest arrives.
                    while (!_stopnow && (match = Regex.Match(content, @"[^:\d]*:\d+:\d+")).Success)
                    {
                        RemoteKeyCode code = new RemoteKeyCode(match.Value);
                        inputDlg._KeyEvents.Enqueue(code);
                        content = content.Substring(match.Index + match.Length);

                        // Action code 99 stops the server. Codes after it in the same data are not
                        // queued, and no further receive is posted.
                        if (code.actionCode == 99)
                        {
                            // stop the server!
                            _stopnow = true;
                        }
                    }
                    if (!_stopnow)
                    {
                        // Keep what is left and wait for the next key code.
                        state.sb = new StringBuilder(content);
                        responseHandler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

        }

        private void Send(Socket handler, String data)
        {
            // Convert the string data to byte data using UTF8 encoding.  
            byte[] byteData = Encoding.UTF8.GetBytes(data);

            // Begin sending the data to the remote device.  
            handler.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), handler);
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket handler = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.  
                handler.EndSend(ar);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // GaugeServer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1, 1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "GaugeServer";
            this.Text = "GaugeServer";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.ResumeLayout(false);

        }

        #endregion

        private IContainer components;
    }

    // State object for reading client data asynchronously  
    public class StateObject
    {
        // Client socket.  
        public Socket workSocket = null;
        // Size of receive buffer.  
        public const int BufferSize = 1024;
        // Receive buffer.  
        public byte[] buffer = new byte[BufferSize];
        // Received data string.  
        public StringBuilder sb = new StringBuilder();
    }

}
