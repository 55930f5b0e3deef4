/*
 * Runs a TCP client that exchanges length-prefixed messages of type T through a supplied
 * serializer, with socket completions arriving on I/O threads. Connect resolves the host once and
 * tries each resolved address in turn. When a connection succeeds, one byte array is split into a
 * receive half and a send half. Decoded messages collect in readMessageQueue, while outgoing
 * messages wait in sendMessageQueue until StartSend packs them into the send half. Events fire
 * only from ProcessMessages, which the owner must call regularly. Interlocked integer flags
 * coordinate the I/O callbacks with the owner's thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public class SerializedConnection<T> : IDisposable
{
	/// <summary>
	/// Must be set before connecting; it reads and writes the length prefix that frames each
	/// message.
	/// </summary>
	public ISerializer<T> serializer;
	public string serverAddress;
	public int serverPort;
	public bool tcpNoDelay = true;
	/// <summary>
	/// Byte size of each half of communicationBuffer; a single message must fit in one half.
	/// </summary>
	public int bufferSize = 1024;
	
	public delegate void OnReadMessage(T incomingMessage);
	/// <summary>
	/// Starts with an empty handler, so it is invoked without a null check, unlike the other
	/// events.
	/// </summary>
	public event OnReadMessage onReadMessage = delegate { };
	public delegate void OnConnectionComplete();
	public event OnConnectionComplete onConnectionComplete;
	public delegate void OnConnectionFailed();
	public event OnConnectionFailed onConnectionFailed;
	public delegate void OnConnectionError(string error);
	public event OnConnectionError onConnectionError;

	/// <summary>
	/// Connect requires Unconnected. Failures and CloseConnection set Error, and only
	/// ProcessMessages, after reporting the error, returns the state to Unconnected.
	/// </summary>
	private enum ConnectionState { Unconnected, Connecting, Connected, Disconnecting, Error };
	private ConnectionState connectionState = ConnectionState.Unconnected;
	public bool isConnected { get { return (ConnectionState.Connected == connectionState); } }
	
	public Socket clientSocket
	{
		get { return socket; }
	}
	
	Socket socket = null;

	SocketAsyncEventArgs receiveEventArg = null;
	int currentReceiveBufferBytes = 0;
	/// <summary>
	/// Writable view over the receive half; currentReceiveBufferBytes counts the not-yet-parsed
	/// bytes at its start.
	/// </summary>
	MemoryStream receiveStream = null;

	SocketAsyncEventArgs sendEventArg = null;
	Queue<T> sendMessageQueue = new Queue<T>();
	int currentSendBufferBytes = 0;
	/// <summary>
	/// View over the send half; currentSendBufferBytes counts the serialized bytes at its start
	/// that are not yet sent.
	/// </summary>
	MemoryStream sendStream = null;

	/// <summary>
	/// Holds 2×bufferSize bytes: [0, bufferSize) for receiving and [bufferSize, 2×bufferSize) for
	/// sending. It is allocated once and reused across reconnects.
	/// </summary>
	byte[] communicationBuffer = null;

	// Various atomic counters (interlocked)
	int receiveCount = 0;
	/// <summary>
	/// sendCount is 1 while a send is being prepared or is in flight, so only one SendAsync runs at
	/// a time; receiveCount is 1 from Connect until failure or close.
	/// </summary>
	int sendCount = 0;
	/// <summary>
	/// Set by any failure or by Disconnect; each I/O callback checks it and stops.
	/// </summary>
	int needToClose = 0;

	// Our read queue, processed from the main update thread
	Queue<T> readMessageQueue = new Queue<T>();
	
	// Connection complete/failed sync services
	int signalConnectionComplete = 0;
	/// <summary>
	/// Raised on I/O threads and consumed exactly once by ProcessMessages through CompareExchange.
	/// </summary>
	int signalConnectionFailed = 0;
	
	// Internal connection management
	IPAddress[] serverAddresses;
	/// <summary>
	/// Index of the address currently being tried; it wraps to 0 after every address has failed.
	/// </summary>
	int currentConnectAddressIndex;
	/// <summary>
	/// The first error message is kept, because later writes use CompareExchange against null.
	/// </summary>
	string connectionError = null;
	
	public string nextConnectIPString
	{
		get
		{
			// Resolves lazily, and a failed resolution here also moves the connection into the
			// Error state.
			if (serverAddresses == null) ResolveServerAddresses();
			if (serverAddresses == null || currentConnectAddressIndex >= serverAddresses.Length) return string.Empty;
			return serverAddresses[currentConnectAddressIndex].ToString();
		}
	}

	/// <summary>
	/// Caches the host's addresses and restarts at the first one; a lookup error or an empty result
	/// sets Error with a message and returns false.
	/// </summary>
	bool ResolveServerAddresses()
	{
		try	{ serverAddresses = Dns.GetHostAddresses(serverAddress); }
		catch(SocketException e)
		{
			connectionState = ConnectionState.Error;
			connectionError = "Unabled to resolve host address: " + e.Message;
			return false;
		}
		
		if (serverAddresses.Length == 0) 
		{
			connectionState = ConnectionState.Error;
			connectionError = "No addresses found for host: " + serverAddress;
			serverAddresses = null;
			return false;
		}
		
		currentConnectAddressIndex = 0;
		return true;
	}
	
	/// <summary>
	/// Returns false unless the connection is Unconnected, so after an error ProcessMessages must
	/// run before a retry. The receiveCount guard rejects a second Connect that overlaps one in
	/// progress.
	/// </summary>
	public bool Connect()
	{
		if (ConnectionState.Unconnected != connectionState) return false;	
		if (null == serverAddresses && (!ResolveServerAddresses())) return false;

		if (0 != Interlocked.CompareExchange(ref receiveCount, 1, 0)) return false;
		
		// Clears the close flag left by a previous connection, so the callbacks of the new
		// connection are not stopped at once.
		Interlocked.Exchange(ref needToClose, 0);
		
		connectionError = null;
		connectionState = ConnectionState.Connecting;
		StartConnection();
		return true;
	}
	
	void StartConnection()
	{		
		bool pending = true;
		// Each attempt uses a new socket and a new event args object for the currently indexed
		// address.
		SocketAsyncEventArgs e = new SocketAsyncEventArgs();

		try
		{	
			IPAddress address = serverAddresses[currentConnectAddressIndex];
			socket = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			e.RemoteEndPoint = new IPEndPoint(address, serverPort);
			e.Completed += new EventHandler<SocketAsyncEventArgs>(ConnectionCompleted);
		
			Interlocked.Exchange(ref signalConnectionComplete, 0);
			Interlocked.Exchange(ref signalConnectionFailed, 0);

			pending = socket.ConnectAsync(e);
		}
		catch(Exception error)
		{
			connectionError = error.Message;
			connectionState = ConnectionState.Error;
			if (null != socket) socket = null; 

			Interlocked.Exchange(ref receiveCount, 0);
			Interlocked.Exchange(ref signalConnectionFailed, 1);
		}

		// ConnectAsync returns false when it finished synchronously, and then Completed will not
		// fire, so the handler is called directly. After an exception, pending stays true and the
		// handler is skipped.
		if (!pending) ConnectionCompleted(socket, e);
	}
	
	void ConnectionCompleted(object sender, SocketAsyncEventArgs arg)
	{	
		// A Disconnect during connecting closes the socket and reports failure rather than
		// success.
		if (0 != needToClose)
		{
			CloseConnection();
			Interlocked.Exchange(ref signalConnectionFailed, 1);
			return;
		}
		if (SocketError.Success != arg.SocketError)
		{
			// Moves to the next address; with two addresses, a failure on index 0 retries index 1,
			// and a failure there resets to 0 and reports the last SocketError.
			currentConnectAddressIndex++;
			if (currentConnectAddressIndex >= serverAddresses.Length)
			{
				currentConnectAddressIndex = 0;
				
				Interlocked.CompareExchange(ref connectionError, arg.SocketError.ToString(), null);

				connectionState = ConnectionState.Error;
				Interlocked.Exchange(ref receiveCount, 0);
				Interlocked.Exchange(ref signalConnectionFailed, 1);
				return;
			}
			else
			{
				StartConnection();
				return;
			}
		}
		
		// WriteMessage queues even while not connected, so anything queued before the connection
		// completes is discarded here.
		lock(sendMessageQueue)
		{
			sendMessageQueue.Clear();
		}
		
		if (null == communicationBuffer) communicationBuffer = new byte[bufferSize * 2];
		
		if (null == receiveEventArg)
		{			
			receiveEventArg = new SocketAsyncEventArgs();
			receiveEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(ReceiveCompleted);
			receiveEventArg.SetBuffer(communicationBuffer, 0, bufferSize);
			currentReceiveBufferBytes = 0;
			receiveStream = new MemoryStream(communicationBuffer, 0, bufferSize, true, true);
		}
		// The event args can outlive a socket, so they are pointed at the current one on every
		// connection.
		receiveEventArg.AcceptSocket = socket;
		
		if (null == sendEventArg)
		{			
			sendEventArg = new SocketAsyncEventArgs();
			sendEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(SendCompleted);
			sendEventArg.SetBuffer(communicationBuffer, bufferSize, bufferSize);
			currentSendBufferBytes = 0;
			sendStream = new MemoryStream(communicationBuffer, bufferSize, bufferSize, true, true);
		}
		sendEventArg.AcceptSocket = socket;

		socket.NoDelay = tcpNoDelay;
		connectionState = ConnectionState.Connected;
		// Success is signalled before the first receive is posted, so onConnectionComplete fires
		// in the same ProcessMessages call as, or an earlier one than, the first message.
		Interlocked.Exchange(ref signalConnectionComplete, 1);
		StartReceive();
	}

	private void StartReceive()
	{
		bool pending = false;
		
		try
		{	       
			// Receives into the free tail after any partial message kept from the last pass; with
			// bufferSize 1024 and 100 leftover bytes, this is offset 100, count 924.
			receiveEventArg.SetBuffer(currentReceiveBufferBytes, bufferSize - currentReceiveBufferBytes);
			pending = receiveEventArg.AcceptSocket.ReceiveAsync(receiveEventArg);
		}
		catch (Exception error)
		{
			Interlocked.CompareExchange(ref connectionError, error.Message, null);
			Interlocked.Exchange(ref needToClose, 1);
			CloseConnection();
			return;
		}

		if (!pending) ReceiveCompleted(socket, receiveEventArg);
	}
	
	void ReceiveCompleted(object sender, SocketAsyncEventArgs e)
	{	
		if (null == receiveEventArg) return;

		// Zero bytes with success means the peer closed the connection.
		if (SocketError.Success != receiveEventArg.SocketError || 0 == receiveEventArg.BytesTransferred)
		{
			if (SocketError.Success != receiveEventArg.SocketError) Interlocked.CompareExchange(ref connectionError, "Socket error: " + receiveEventArg.SocketError.ToString(), null);
			else Interlocked.CompareExchange(ref connectionError, "Zero bytes transferred, connection must have closed", null);
			Interlocked.Exchange(ref needToClose, 1);
		}
		
		if (needToClose != 0)
		{
			CloseConnection();
			return;
		}

		try
		{
			currentReceiveBufferBytes += receiveEventArg.BytesTransferred;
			// The stream length is limited to the valid bytes, so the serializer sees only data
			// that has arrived, parsed from offset 0.
			receiveStream.SetLength(currentReceiveBufferBytes);
			receiveStream.Seek(0, SeekOrigin.Begin);

			long lastMessageEndPos = receiveStream.Position;		
			
			for(;;)
			{
				T message;
				// ReadMessage returns true with a default message when the next message is still
				// incomplete, which ends the loop; false means decoding failed.
				if (ReadMessage(receiveStream, out message)) 
				{
					if (null == message) break;										
					lastMessageEndPos = receiveStream.Position;				
					lock (readMessageQueue) { readMessageQueue.Enqueue(message); }
				}
				else
				{			
					Interlocked.Exchange(ref needToClose, 1);
					CloseConnection();
					return;
				}
			}

			// keep any leftovers from this deserialization, if any
			if (0 != lastMessageEndPos)
			{
				currentReceiveBufferBytes -= (int)lastMessageEndPos;
				if (currentReceiveBufferBytes > 0) Buffer.BlockCopy(communicationBuffer, (int)lastMessageEndPos, communicationBuffer, 0, currentReceiveBufferBytes);
			}
			receiveStream.SetLength(bufferSize); // restore Capacity
			StartReceive();
		}	
		catch (Exception error)
		{
			Interlocked.CompareExchange(ref connectionError, "Message processing error: " + error.ToString(), null);
			Interlocked.Exchange(ref needToClose, 1);
			CloseConnection();
		}
	}
	
	/// <summary>
	/// Reads only the length prefix first and rewinds if the whole body has not arrived yet. Before
	/// full decoding it rewinds again, so DeserializeWithLengthPrefix reads the prefix itself.
	/// </summary>
	bool ReadMessage(Stream dataStream, out T message)
	{
		message = default(T);
		long postition = dataStream.Position;

		try
		{
			int size;

			if (!serializer.TryReadLengthPrefix(dataStream, out size))
			{
				// Reset data stream to where we were and continue
				dataStream.Position = postition;
				return true;
			}

			// The position now sits just past the prefix, so this compares the body end with the
			// received bytes.
			if (dataStream.Position + size > dataStream.Length)
			{
				// Reset data stream to where we were and continue
				dataStream.Position = postition;
				return true;
			}

			dataStream.Position = postition;
			message = serializer.DeserializeWithLengthPrefix(dataStream);
		}
		catch (Exception error)
		{
			Interlocked.CompareExchange(ref connectionError, "Serialization error reading message: " + error.ToString(), null);
			return false;
		}

		return true;
	}
		
	/// <summary>
	/// Packs queued messages after any unsent bytes until the send half is full. If another send
	/// holds sendCount, this call does nothing and SendCompleted calls it again afterwards.
	/// </summary>
	void StartSend()
	{		
		if (0 != Interlocked.CompareExchange(ref sendCount, 1, 0)) return;
		sendStream.Position = currentSendBufferBytes;				
		lock(sendMessageQueue)
		{
			while (sendMessageQueue.Count > 0) 
			{			
				T outgoingMessage = sendMessageQueue.Peek();
				if (WriteMessage(sendStream, outgoingMessage))
				{
					sendMessageQueue.Dequeue();
					currentSendBufferBytes = (int) sendStream.Position;
				}
				else
				{
					// The buffer is empty and we can't serialize this message
					if (0 == currentSendBufferBytes)
					{
						sendMessageQueue.Dequeue();
						Interlocked.CompareExchange(ref connectionError, "Unable to serialize outgoing message, must be too big for the communication buffer", null);
						Interlocked.Exchange(ref needToClose, 1);
						Interlocked.Exchange(ref sendCount, 0);
						return;
					}
					// A message that does not fit stays queued for the next pass, once sent bytes
					// have freed space.
					break;
				}
			}
		}
		
		if (0 == currentSendBufferBytes)
		{ 
			Interlocked.Exchange(ref sendCount, 0);
			return;
		}

		bool pending = false;
		
		try
		{	       
			// Sends from the start of the send half, covering every packed byte.
			sendEventArg.SetBuffer(bufferSize, currentSendBufferBytes);
			pending = sendEventArg.AcceptSocket.SendAsync(sendEventArg);
		}
		catch(SocketException error)
		{
			Interlocked.CompareExchange(ref connectionError, error.Message, null);
			Interlocked.Exchange(ref needToClose, 1);
			Interlocked.Exchange(ref sendCount, 0);
			return;
		}
		
		if (!pending) SendCompleted(sendEventArg.AcceptSocket, sendEventArg);	
	}
	
	bool WriteMessage(Stream dataStream, T message)
	{
		// A full fixed-size MemoryStream throws NotSupportedException on a write past its
		// capacity; rewinding lets the next attempt overwrite the partial bytes.
		long position = dataStream.Position;

		try
		{
			serializer.SerializeWithLengthPrefix(dataStream, message);
			return true;
		}
		catch (NotSupportedException)
		{
			dataStream.Position = position;
		}
		return false;
	}
	
	void SendCompleted(object sender, SocketAsyncEventArgs e)
	{	
		if (null == sendEventArg)
		{
			Interlocked.Exchange(ref sendCount, 0);
			return;
		}

		if (SocketError.Success != sendEventArg.SocketError)
		{
			Interlocked.CompareExchange(ref connectionError, "Send Socket Error: " + sendEventArg.SocketError.ToString(), null);
			Interlocked.Exchange(ref needToClose, 1);


			try 
			{
				socket.Shutdown(SocketShutdown.Both); // THIS IS THE ONLY SOLUTION TO STOP HANGING CONNECTIONS
			}
			catch (Exception)
			{ 
				// Ignore 
			}
		}
		
		if (needToClose != 0)
		{ 
			Interlocked.Exchange(ref sendCount, 0);
			return;
		}
		
		// A partial send moves the remainder forward: with 500 bytes pending and 300 sent, 200
		// bytes are copied from bufferSize+300 to bufferSize.
		currentSendBufferBytes -= sendEventArg.BytesTransferred;
		if (currentSendBufferBytes > 0) Buffer.BlockCopy(communicationBuffer, bufferSize + sendEventArg.BytesTransferred, communicationBuffer, bufferSize, currentSendBufferBytes);

		// sendCount is released before StartSend so that call can take it again and continue
		// draining the queue.
		Interlocked.Exchange(ref sendCount, 0);
		StartSend();
	}

	public void WriteMessage(T message)
	{
		lock(sendMessageQueue) { sendMessageQueue.Enqueue(message); }
		// Sending starts only in the Connected state; messages queued earlier are cleared when a
		// connection completes.
		if (ConnectionState.Connected == connectionState) StartSend();
	}
	
	/// <summary>
	/// Raises events on the caller's thread in this order: completion, received messages, error,
	/// then failure. Message handlers run while readMessageQueue is locked, so the receive callback
	/// waits for them before it can enqueue.
	/// </summary>
	public void ProcessMessages()
	{
		if (1 == Interlocked.CompareExchange(ref signalConnectionComplete, 0, 1))
			if (onConnectionComplete != null) onConnectionComplete();

		lock(readMessageQueue)
		{
			while (readMessageQueue.Count > 0) onReadMessage(readMessageQueue.Dequeue());
		}

		if (ConnectionState.Error == connectionState)
		{
			if (onConnectionError != null) onConnectionError(connectionError);
			connectionError = null;
			connectionState = ConnectionState.Unconnected;
		}

		if (1 == Interlocked.CompareExchange(ref signalConnectionFailed, 0, 1))
			if (onConnectionFailed != null) onConnectionFailed();
	}

	/// <summary>
	/// Closes only the sending direction, so data can still be received.
	/// </summary>
	public void ShutdownSend()
	{
		if (null == socket) return;
		try { socket.Shutdown(SocketShutdown.Send); }
		catch (SocketException) { /* already closed */ }
	}
	
	/// <summary>
	/// Sets the close flag and shuts the socket down; the pending receive then completes, and its
	/// callback, seeing the flag, calls CloseConnection.
	/// </summary>
	public void Disconnect()
	{
		if (ConnectionState.Disconnecting == connectionState) return;
		Interlocked.Exchange(ref needToClose, 1);
		if (null != socket) 
		{
			try { socket.Shutdown(SocketShutdown.Both); }
			catch (SocketException) { /* probably error or already closed */ }
			catch (ObjectDisposedException) { /* might have failed to connect */ }
		}
	}
	
	public void Dispose()
	{
		if (null == socket) return;
		try // currently synchronous
		{
			socket.Shutdown(SocketShutdown.Both);
			socket.Close();
		}
		catch(Exception) {}
		
		// Waits in 25 ms sleeps for up to about 50 ms for the receive and send flags to clear
		// before dropping the event args.
		Stopwatch stopwatch = new Stopwatch();
		stopwatch.Start();
		
		// wait 50 ms for events to stop
		while (((0 != receiveCount) || (0 != sendCount)) && stopwatch.ElapsedMilliseconds < 50) Thread.Sleep(25);
		
		if (null != receiveEventArg)
		{
			receiveEventArg.AcceptSocket = null;
			receiveEventArg = null;
		}
		
		if (null != sendEventArg)
		{
			sendEventArg.AcceptSocket = null;
			sendEventArg = null;			
		}

		socket = null;
	}

	/// <summary>
	/// Waits in 25 ms sleeps for up to about 50 ms to take sendCount, which lets an in-flight send
	/// finish. It then closes the socket and drops the event args, so late callbacks return at
	/// their null checks. Finally it sets Error for ProcessMessages to report.
	/// </summary>
	private void CloseConnection()
	{	
		Interlocked.Exchange(ref needToClose, 1);
		try
		{
			if (socket != null) socket.Shutdown(SocketShutdown.Both);
		}
		catch (Exception) {}

		//wait for the pending operations to complete
		Stopwatch stopwatch = new Stopwatch();
		stopwatch.Start();
		while ((0 != Interlocked.CompareExchange(ref sendCount, 1, 0)) && stopwatch.ElapsedMilliseconds < 50) Thread.Sleep(25);
		
		try
		{
			if (null != socket) socket.Close();
		}
		catch (Exception) {}
		socket = null;

		if (null != receiveEventArg)
		{
			receiveEventArg.AcceptSocket = null;
			receiveEventArg = null;
		}

		if (null != sendEventArg)
		{
			sendEventArg.AcceptSocket = null;
			sendEventArg = null;
		}

		connectionState = ConnectionState.Error;
		// Clearing receiveCount allows the next Connect once ProcessMessages has reset the state.
		Interlocked.Exchange(ref receiveCount, 0);
		Interlocked.Exchange(ref sendCount, 0);
	}
}
