/*
 * Sends and receives length-prefixed messages of type T over a non-blocking TCP socket, using the
 * supplied ISerializer. Connect blocks until connected, then switches the socket to non-blocking
 * and allocates send and receive buffers of bufferSize bytes. WriteMessage serializes into the
 * send buffer and sends what the socket accepts, keeping the rest for the next write.
 * ProcessMessages must be called repeatedly: it drains available bytes, parses whole messages,
 * raises onReadMessage for each, and turns any recorded error or a closed peer into the
 * Unconnected state with failure events.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;

public class TcpClientSerializedConnection<T> : IDisposable
{
	public ISerializer<T> serializer;
	public bool tcpNoDelay = true;

	private TcpClient tcpClient;
	public string serverAddress;
	public int serverPort;
	public int bufferSize = 1024;

	/// <summary>
	/// Bytes at the start of sendBuffer, counted by currentSendBufferBytes, are serialized but not
	/// yet sent; sendStream writes into the same array.
	/// </summary>
	private byte[] sendBuffer;
	private int currentSendBufferBytes = 0;
	private MemoryStream sendStream;

	/// <summary>
	/// receiveBuffer holds currentReceiveBufferBytes received but unparsed bytes, read through
	/// receiveStream.
	/// </summary>
	private byte[] receiveBuffer;
	private int currentReceiveBufferBytes = 0;
	private MemoryStream receiveStream;

	private string connectionError;

	private enum ConnectionState
	{
		Unconnected,
		Connecting,
		Connected,
		Disconnecting,
		Error
	}
	private ConnectionState connectionState = ConnectionState.Unconnected;

	public bool isConnected
	{
		get { return (ConnectionState.Connected == connectionState); }
	}


	public delegate void OnConnectionComplete();
	public event OnConnectionComplete onConnectionComplete;

	public delegate void OnConnectionFailed();
	public event OnConnectionFailed onConnectionFailed;

	public delegate void OnConnectionError(string error);
	public event OnConnectionError onConnectionError;

	public delegate void OnReadMessage(T incomingMessage);
	/// <summary>
	/// Starts with an empty handler so it can be raised with no subscribers.
	/// </summary>
	public event OnReadMessage onReadMessage = delegate(T incomingMessage) { };

	public delegate void OnConnectionLog(string logMessage);
	public event OnConnectionLog onConnectionLog;

	private Queue<T> readMessageQueue = new Queue<T>();

	public bool Connect()
	{
		// A failed connect or write leaves Error, so Connect returns false until ProcessMessages
		// turns it into Unconnected.
		if (connectionState != ConnectionState.Unconnected)
		{
			return false;
		}

		connectionError = null;
		connectionState = ConnectionState.Connecting;
		currentSendBufferBytes = 0;
		currentReceiveBufferBytes = 0;

		try
		{
			if (onConnectionLog != null)
			{
				onConnectionLog("Attempting to connect to " + serverAddress + " on port " + serverPort);
			}
			tcpClient = new TcpClient();
			tcpClient.Connect(serverAddress, serverPort);
			// Non-blocking from here, so Send and Receive throw WouldBlock instead of waiting.
			tcpClient.Client.Blocking = false;
			tcpClient.NoDelay = tcpNoDelay;

			receiveBuffer = new byte[bufferSize];
			// The stream wraps the array itself, so bytes written by Receive are visible to the
			// serializer.
			receiveStream = new MemoryStream(receiveBuffer, 0, bufferSize, true, true);

			sendBuffer = new byte[bufferSize];
			sendStream = new MemoryStream(sendBuffer, 0, bufferSize, true, true);

			connectionState = ConnectionState.Connected;

			onConnectionComplete();
			return true;
		}
		catch (Exception exception)
		{
			if (onConnectionLog != null)
			{
				onConnectionLog("Exception when connecting to " + serverAddress + " on port " + serverPort + " message: " + exception);
			}

			connectionError = exception.Message;
			connectionState = ConnectionState.Error;
			if (tcpClient != null)
			{
				tcpClient.Close();
				tcpClient = null;
			}
		}

		onConnectionFailed();
		return false;
	}

	public void WriteMessage(T message)
	{
		if (connectionState == ConnectionState.Connected)
		{
			try
			{
				long position = sendStream.Position;
				serializer.SerializeWithLengthPrefix(sendStream, message);

				// Example: 10 pending bytes plus a 30-byte message make 40; if Send takes 25, the
				// last 15 move to the front and the stream resumes at 15. A message too big for
				// the free space makes the fixed-size stream throw, which becomes Error.
				currentSendBufferBytes += (int)(sendStream.Position - position);
				int bytesWritten = tcpClient.Client.Send(sendBuffer, 0, currentSendBufferBytes, SocketFlags.None);
				currentSendBufferBytes -= bytesWritten;
				if (currentSendBufferBytes > 0)
				{
					Buffer.BlockCopy(sendBuffer, bytesWritten, sendBuffer, 0, currentSendBufferBytes);
				}
				sendStream.Seek(currentSendBufferBytes, SeekOrigin.Begin);
				// Length is kept at the full buffer so the free space after the pending bytes
				// stays writable.
				sendStream.SetLength(bufferSize);
			}
			catch (Exception exception)
			{
				SocketException socketException = exception as SocketException;
				if (socketException != null && socketException.SocketErrorCode == SocketError.WouldBlock)
				{
					// The bytes stay pending and are sent with the next write.
					return;
				}
				connectionError = exception.Message;
				connectionState = ConnectionState.Error;
			}
		}
	}

	public void ProcessMessages()
	{
		try
		{
			while (connectionState == ConnectionState.Connected && tcpClient.Client.Available > 0)
			{
				// Receives into the free space after the unparsed bytes.
				currentReceiveBufferBytes += tcpClient.Client.Receive(receiveBuffer, currentReceiveBufferBytes, bufferSize - currentReceiveBufferBytes, SocketFlags.None);
				receiveStream.SetLength(currentReceiveBufferBytes);
				// Length marks the valid bytes so parsing stops there, and parsing restarts at the
				// buffer start.
				receiveStream.Seek(0, SeekOrigin.Begin);
				long messageStartPosition = 0;
				while (true)
				{
					T incomingMessage;
					// ReadMessage returns true with a message, true with null when bytes are
					// incomplete, or false on a serializer error.
					if (ReadMessage(receiveStream, out incomingMessage))
					{
						if (incomingMessage != null)
						{
							messageStartPosition = receiveStream.Position;
							readMessageQueue.Enqueue(incomingMessage);
						}
						else
						{
							// Waiting for more data to arrive before we can process the next message
							break;
						}
					}
					else
					{
						// Something failed in the message processing. Disconnect now.
						connectionState = ConnectionState.Error;
						break;
					}
				}

				// Remove any bytes that were processed from the buffer and stream
				currentReceiveBufferBytes -= (int)messageStartPosition;
				if ((messageStartPosition != 0) && (currentReceiveBufferBytes > 0))
				{
					// E.g. 100 bytes with 60 consumed: the remaining 40 move to the front.
					Buffer.BlockCopy(receiveBuffer, (int)messageStartPosition, receiveBuffer, 0, currentReceiveBufferBytes);
				}
				receiveStream.SetLength(bufferSize);
				// A full buffer without one whole message can take no more bytes. Disconnect now.
				if (currentReceiveBufferBytes == bufferSize)
				{
					connectionError = "Message larger than the receive buffer";
					connectionState = ConnectionState.Error;
				}
			}
		}
		catch (Exception exception)
		{
			connectionState = ConnectionState.Error;
			connectionError = exception.Message;
		}

		// Messages parsed before an error are still delivered.
		while (readMessageQueue.Count > 0)
		{
			T msg = readMessageQueue.Dequeue();
			onReadMessage(msg);
		}

		if (connectionState == ConnectionState.Error)
		{
			connectionState = ConnectionState.Unconnected;
			if (onConnectionError != null)
			{
				onConnectionError(connectionError);
			}
			connectionError = null;
			Disconnect();
			onConnectionFailed();
		}

		// A socket that polls readable with nothing available means the peer closed the
		// connection.
		if (connectionState == ConnectionState.Connected && (!tcpClient.Connected || (tcpClient.Client.Poll(0, SelectMode.SelectRead) && tcpClient.Client.Available == 0)))
		{
			connectionState = ConnectionState.Unconnected;
			onConnectionFailed();
		}
	}

	public void ShutdownSend()
	{
		if (tcpClient != null)
		{
			// Closes only the sending direction; receiving continues.
			tcpClient.Client.Shutdown(SocketShutdown.Send);
		}
	}

	public void Disconnect()
	{
		if (tcpClient != null)
		{
			tcpClient.Close();
			tcpClient = null;
		}
		connectionState = ConnectionState.Unconnected;
	}

	public void Dispose()
	{
		try
		{
			if (tcpClient != null)
			{
				tcpClient.Close();
			}
		}
		catch (Exception)
		{
		}
		finally
		{
			tcpClient = null;
		}
	}

	private bool ReadMessage(Stream dataStream, out T message)
	{
		message = default(T);

		// The position is restored whenever the message is incomplete, so the same bytes are
		// parsed again after more arrive.
		long initialPosition = dataStream.Position;
		try
		{
			int messageBytes;
			if (!serializer.TryReadLengthPrefix(dataStream, out messageBytes))
			{
				dataStream.Position = initialPosition;
				return true;
			}

			// Make sure there's enough bytes to read the message.
			if (dataStream.Position + messageBytes > dataStream.Length)
			{
				dataStream.Position = initialPosition;
				return true;
			}
			// The full read starts again from the prefix.
			dataStream.Position = initialPosition;
			message = serializer.DeserializeWithLengthPrefix(dataStream);
		}
		catch (Exception e)
		{
			connectionError = "Serialization error reading message: " + e;
			return false;
		}

		return true;
	}
}
