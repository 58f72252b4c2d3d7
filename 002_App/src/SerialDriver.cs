/*
 * Sends text lines to a serial device through a queue that a worker thread drains, and reads
 * replies by polling until a prompt arrives. Open creates the queue and starts QueueCommand on
 * that thread. WriteDataAsync blocks until the queue is empty, enqueues, then waits while
 * _waitResponse is set. WriteDataSync sets that flag first; the worker clears it whenever it finds
 * the queue empty, and ReadDataSync clears it on a ">>>" prompt. Close stops and joins the worker,
 * while Dispose takes the worker's lock, closes the port and drops the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace App
{
    public class SerialDriver
    {
        /// <summary>
        /// Created by Open and set to null by Close and Dispose. The worker stops when it finds
        /// null, and writes attempted then throw and return false.
        /// </summary>
        private Queue<string> _qCommand;
        /// <summary>
        /// Set by WriteDataSync and cleared by the worker or ReadDataSync; volatile because these
        /// run on different threads.
        /// </summary>
        private volatile bool _waitResponse;
        /// <summary>
        /// Checked by the worker at the top of each 50 ms cycle; Close sets it before joining.
        /// </summary>
        private volatile bool _shouldStop;

        /// <summary>
        /// Copies of the port settings; the public properties below change only these, not the
        /// SerialPort.
        /// </summary>
        private string _portname;
        private int _baudrate;

        private Parity _parity;
        private int _databits;
        private StopBits _stopbits;
        private Handshake _handshake;
        private bool _isOpen;

        private Thread queueThread;
        private object _lock = new object();

        private SerialPort _serialPort = new SerialPort();

        public SerialPort Serial
        {
            get =>_serialPort;
            set => _serialPort = value;
        }

        private ManualResetEvent mre = new ManualResetEvent(false);
        private AutoResetEvent dataReceived = new AutoResetEvent(false);

        /// <summary>
        /// Applied to the port only inside SetPortInfo, so changing them later has no effect until
        /// it runs again.
        /// </summary>
        public int readTimeOut = 5000;
        public int writeTimeOut = 5000;

        public SerialDriver()
        {
        }

        public SerialDriver(string port, int baud = 115200, Parity parity = Parity.None, int databits = 8, StopBits stopbits = StopBits.One, Handshake handshake = Handshake.None)
        {
            SetPortInfo(port, baud, parity, databits, stopbits, handshake);
        }

        /// <summary>
        /// Sets each value on the SerialPort and in the copy fields together. Setting PortName on
        /// an open SerialPort throws, so call this before the port is opened.
        /// </summary>
        public void SetPortInfo(string port, int baud = 115200, Parity parity = Parity.None, int databits = 8, StopBits stopbits = StopBits.One, Handshake handshake = Handshake.None)
        {
            _serialPort.PortName = _portname = port;
            _serialPort.BaudRate = _baudrate = baud;
            _serialPort.Parity = _parity = parity;
            _serialPort.DataBits = _databits = databits;
            _serialPort.StopBits = _stopbits = stopbits;
            _serialPort.Handshake = _handshake = handshake;
            _serialPort.ReadTimeout = readTimeOut;
            _serialPort.WriteTimeout = writeTimeOut;
        }

        /// <summary>
        /// Polls ReadExisting, appending, until the trimmed text ends with the "&gt;&gt;" prompt
        /// that follows the unit's reply. Any exception returns an empty string.
        /// </summary>
        public string ReadDataAsync()
        {
            try
            {             
                String reply = Read();
                // ReadExisting returns at once with whatever is buffered, possibly nothing, so
                // this loop repeats without a time limit until the prompt arrives or the port
                // throws.
                while (!reply.Trim().EndsWith(">>"))
                {
                    reply += Read();
                }
                return reply;
            }
            catch
            {
                return "";
            }
        }

        public string ReadDataSync()
        {
            try
            {
                // ReadDataAsync stops on ">>", which a ">>>" ending also satisfies, so both
                // prompts return here.
                string reply = ReadDataAsync();
                // A ">>>" prompt at the end of the reply ends the wait in WriteDataSync.
                if (reply.Trim().EndsWith(">>>"))
                {
                    _waitResponse = false;
                }
                return reply;
            }
            catch
            {
                return "";
            }
        }

        public bool WriteDataAsync(string command)
        {
            try
            {
				// Waits until the worker has drained earlier commands. A null queue, before Open
				// or after Close, throws here and the method returns false.
				while(_qCommand.Count > 0)
				    Thread.Sleep(100);

				// The worker dequeues under the same lock.
				lock (_lock)
					_qCommand.Enqueue(command);

				// When WriteDataSync has set the flag, this waits until the worker or ReadDataSync
				// clears it; this wait has no time limit of its own.
				while (_waitResponse)
					Thread.Sleep(100);

				return true;
			}
			catch
			{
				return false;
            }
        }

        /// <summary>
        /// First waits for any earlier waiting call to clear the flag, then sets the flag to
        /// WaitResponse. Returns false once the flag is clear and true if it is still set after 30
        /// seconds, so true signals a timeout. With WaitResponse false, the call returns false as
        /// soon as WriteDataAsync does.
        /// </summary>
        public bool WriteDataSync(string command, bool WaitResponse = true)
        {
            while (_waitResponse && WaitResponse)
                Thread.Sleep(50);
            _waitResponse = WaitResponse;

            WriteDataAsync(command);

            System.Diagnostics.Stopwatch sw = new Stopwatch();
            sw.Start();
            while (_waitResponse && sw.ElapsedMilliseconds < 30000)
                Thread.Sleep(50);
            
            return _waitResponse;
        }

        /// <summary>
        /// Worker loop started by Open: every 50 ms it writes one queued command, or clears
        /// _waitResponse when the queue is empty. The write happens under the lock, so Dispose
        /// cannot drop the queue or port in the middle of one. The loop exits on _shouldStop or a
        /// null queue.
        /// </summary>
        public void QueueCommand()
		{
			while (true)
			{
				if (_shouldStop)
					break;

				lock (_lock)
				{
					if (_qCommand == null)
						break;

					if (_qCommand.Count > 0)
					{
						Write(_qCommand.Dequeue());
					}
					else
					{
						_waitResponse = false;
					}
				}
				Thread.Sleep(50);
			}
		}

        public SerialPort SerialPort => _serialPort;
        /// <summary>
        /// These setters change only the copy fields; SetPortInfo or the SetPort methods change the
        /// port itself.
        /// </summary>
        public string PortName { get => _portname; set => _portname = value; }
        public int BaudRate { get => _baudrate; set => _baudrate = value; }
        public Parity Parity { get => _parity; set => _parity = value; }
        public int DataBits { get => _databits; set => _databits = value; }
        public StopBits StopBits { get => _stopbits; set => _stopbits = value; }
        public Handshake HandShake { get => _handshake; set => _handshake = value; }

        public void GetDeviceInfo()
        {
        }

        /// <summary>
        /// Takes the worker's lock, so a command being written finishes first and the worker then
        /// finds the queue gone and stops.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_serialPort != null)
                {
                    if (_serialPort.IsOpen)
                        _serialPort.Close();
                }
                _serialPort = null;
                _qCommand = null;
            }
        }

        /// <summary>
        /// Copies the port's current name and baud rate into the copy fields, then creates a fresh
        /// queue and a new worker. Both flags are reset before the start, so a flag left by an
        /// earlier Close does not stop the new worker at once.
        /// </summary>
        public bool Open()
        {
            try
            {
                _portname = _serialPort.PortName;
                _baudrate = _serialPort.BaudRate;
                _isOpen = true;

				_qCommand = new Queue<string>();

				queueThread = new Thread(QueueCommand);
				_waitResponse = false;
				_shouldStop = false;
				queueThread.Start();

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("EXCEPTION : " + e.Message);
                _isOpen = false;
                return false;
            }

        }

        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            dataReceived.Set();
        }

        public void Close()
        {
            try
            {
                _isOpen = false;

				// The worker sees the flag within one 50 ms cycle, and Join waits for it, so the
				// worker has ended before the queue is dropped.
				_shouldStop = true;
				if (queueThread != null)
				{
					queueThread.Join();
					queueThread = null;
				}

				_qCommand = null;

                if (_serialPort != null)
                {
                    _serialPort.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("EXCEPTION : " + ex.Message);
                // A failure while closing leaves the object reporting itself as open.
                _isOpen = true;
            }

        }

        public bool isOpen()
        {
            return _isOpen;
        }

        private string Read()
        {
            return _serialPort.ReadExisting();
        }

        /// <summary>
        /// Commands sent while the port is closed, or that the port fails to take because the unit
        /// was unplugged, are dropped.
        /// </summary>
        private void Write(string message)
        {
            try
            {
                if(_serialPort.IsOpen)
                    _serialPort.WriteLine(message);
            }
            catch (Exception e)
            {
                Console.WriteLine("EXCEPTION : " + e.Message);
            }
        }

        public void SetPortName(string portName)
        {
            // Accepts only names starting with "com" in any case, such as "COM3"; anything else is
            // ignored without error, and a null name throws at ToLower.
            if (portName != "" && portName.ToLower().StartsWith("com"))
                _serialPort.PortName = portName;
        }

        /// <summary>
        /// These setters change the SerialPort only, not the copy fields that the properties
        /// return.
        /// </summary>
        public void SetPortBaudRate(int baudRate)
        {
            _serialPort.BaudRate = baudRate;
        }

        public void SetPortParity(Parity parity)
        {
            _serialPort.Parity = parity;
        }

        public void SetPortDataBits(int dataBits)
        {
            _serialPort.DataBits = dataBits;
        }

        public void SetPortStopBits(StopBits stopBits)
        {
            _serialPort.StopBits = stopBits;
        }

        public void SetPortHandshake(Handshake handshake)
        {
            _serialPort.Handshake = handshake;
        }
    }
}
