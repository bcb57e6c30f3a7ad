/*
 * Handles picking an XNA storage device and reading and writing files on it. Prompt only sets
 * flags. Update opens the selector once the Guide is hidden, and GetDevice, called asynchronously,
 * stores the device or warns when none was chosen. DeviceSelectedEvent fires after a device is
 * chosen or the player continues without saving. Update also detects a disconnected device. Each
 * file helper opens a container synchronously, disposes it, and returns false when the device is
 * not ready or an exception is thrown. A load failure records code 1 and a save failure code 2,
 * which WarningDeviceRemoved uses to choose its message.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace XnaGame
{
	public class StorageManager : GameComponent
	{
		StorageDevice storageDevice;
		
		bool promptDevice;
		/// <summary>
		/// Player for whom the selector opens, or null for any player. It is kept so
		/// SelectNewDevice retries for the same player.
		/// </summary>
		PlayerIndex? promptPlayer;
	
		/// <summary>
		/// False from Prompt until the selection ends, either with a device or by continuing
		/// without saving.
		/// </summary>
		bool endShowSelector;
		bool deviceSelected;
		bool deviceRemoved;

		/// <summary>
		/// 0 means no error, 1 a failed load, 2 a failed save. WarningDeviceRemoved resets it to 0.
		/// </summary>
		int errorFileOperation;

		public bool IsDeviceSelected { get { return deviceSelected; } }
		public bool EndShowSelector { get { return endShowSelector; } }
		public bool IsDeviceReady { get { return storageDevice != null && storageDevice.IsConnected; } }
		public bool IsDeviceRemoved { get { return deviceRemoved; } }

		public event EventHandler DeviceSelectedEvent;

		public StorageManager(Game game)
			: base(game)
		{
		}

		void GetDevice(IAsyncResult result)
		{
			// A null device means the selector was closed without a choice. The warning then
			// offers retry or continue, and the selection flags stay false.
			storageDevice = StorageDevice.EndShowSelector(result);
			if (storageDevice == null)
				WarningNoDeviceSelected();
			else
			{
				endShowSelector = true;
				deviceSelected = true;
			}
			if (DeviceSelectedEvent != null)
				DeviceSelectedEvent(this, EventArgs.Empty);
		}

		public override void Update(GameTime gameTime)
		{
			// The selector is opened only once the Guide is hidden, so Prompt can be called at any
			// time.
			if (promptDevice && !Guide.IsVisible)
			{
				promptDevice = false;
				storageDevice = null;
				if (promptPlayer != null)
					StorageDevice.BeginShowSelector(promptPlayer.Value, GetDevice, null);
				else
					StorageDevice.BeginShowSelector(GetDevice, null);
			}
			else if (storageDevice != null && !storageDevice.IsConnected)
			{
				// A device that disconnects is dropped and marked removed, and the selection flag
				// is cleared, so callers can show WarningDeviceRemoved.
				storageDevice = null;
				deviceRemoved = true;
				deviceSelected = false;
			}
			base.Update(gameTime);
		}

		void WarningNoDeviceSelected()
		{
			MessageBox.StorageWarning(null, SelectNewDevice, ContinueWithoutSaving,
				Strings.Storage1, Strings.Storage2, Strings.Storage3);
		}

		void SelectNewDevice(object sender, PlayerIndexEventArgs e)
		{
			Prompt(promptPlayer);
		}

		void ContinueWithoutSaving(object sender, PlayerIndexEventArgs e)
		{
			endShowSelector = true;
			if (DeviceSelectedEvent != null)
				DeviceSelectedEvent(this, EventArgs.Empty);
		}

		public void WarningDeviceRemoved()
		{
			// Codes 0 and 2 show the same lines. Code 1 uses Storage5 in place of Storage2.
			if (errorFileOperation == 0)
				MessageBox.StorageWarning(null, SelectNewDevice, ContinueWithoutSaving,
					Strings.Storage4, Strings.Storage2, Strings.Storage3);
			else if (errorFileOperation==1)
                MessageBox.StorageWarning(null, SelectNewDevice, ContinueWithoutSaving,
					Strings.Storage4, Strings.Storage5, Strings.Storage3);
			else if (errorFileOperation == 2)
				MessageBox.StorageWarning(null, SelectNewDevice, ContinueWithoutSaving,
					Strings.Storage4, Strings.Storage2, Strings.Storage3);

			errorFileOperation = 0;
			deviceRemoved = false;
		}

		public void Prompt(PlayerIndex? playerIndex)
		{
			promptDevice = true;
			endShowSelector = false;
			deviceSelected = false;
			promptPlayer = playerIndex;
		}

		public StorageContainer OpenStorageContainer(string containerName)
		{
			// The call blocks until the container is open, so every file helper runs
			// synchronously.
			IAsyncResult asyncResult = storageDevice.BeginOpenContainer(containerName, null, null);

			// Wait for the WaitHandle to become signaled.
			asyncResult.AsyncWaitHandle.WaitOne();

			StorageContainer container = storageDevice.EndOpenContainer(asyncResult);
			asyncResult.AsyncWaitHandle.Close();
			return container;
		}

		/// <summary>
		/// The serializer uses the runtime type of the object passed in, so data must already hold
		/// an instance of the target type. It is replaced only on success. A missing file returns
		/// false without setting an error code.
		/// </summary>
		public bool LoadXmlFile(string containerName, string filename, ref object data)
		{
			if (!IsDeviceReady)
			{
				errorFileOperation = 1;
				return false;
			}
			StorageContainer container = null;
			try
			{
				container = OpenStorageContainer(containerName);
				if (!container.FileExists(filename))
				{
					container.Dispose();
					return false;
				}

				Stream file = container.OpenFile(filename, FileMode.Open);
				XmlSerializer serializer = new XmlSerializer(data.GetType());
				try
				{
					data = serializer.Deserialize(file);
				}
				finally
				{
					file.Close();
				}
				container.Dispose();
				return true;
			}
			catch
			{
				errorFileOperation = 1;
				if (container != null)
					container.Dispose();
			}
			return false;
		}

		public bool SaveXmlFile(string containerName, string filename, object data)
		{
			if (!IsDeviceReady)
			{
				errorFileOperation = 2;
				return false;
			}
			StorageContainer container = null;
			try
			{
				container = OpenStorageContainer(containerName);
				// An existing file is deleted before CreateFile writes a fresh one.
				if (container.FileExists(filename))
					container.DeleteFile(filename);

				Stream file = container.CreateFile(filename);

				XmlSerializer serializer = new XmlSerializer(data.GetType());
				try
				{
					serializer.Serialize(file, data);
				}
				finally
				{
					file.Close();
				}
				container.Dispose();
				return true;
			}
			catch
			{
				errorFileOperation = 2;
				if (container != null)
					container.Dispose();
			}
			return false;
		}

		public bool LoadFile(string containerName, string filename, FileAction loadAction)
		{
			if (!IsDeviceReady)
			{
				errorFileOperation = 1;
				return false;
			}
			StorageContainer container = null;
			try
			{
				container = OpenStorageContainer(containerName);
				if (!container.FileExists(filename))
				{
					container.Dispose();
					return false;
				}

				Stream file = container.OpenFile(filename, FileMode.Open);
				try
				{
					// loadAction gets the open stream. If it throws, the stream is closed and the
					// rethrow reaches the outer catch, which records code 1.
					loadAction(file);
				}
				catch
				{
					// Reported as a failed load below.
					file.Close();
					throw;
				}

				// Load is done
				file.Close();
				container.Dispose();
				return true;
			}
			catch
			{
				errorFileOperation = 1;
				if (container != null)
					container.Dispose();
			}
			return false;
		}

		public bool SaveFile(string containerName, string filename, FileAction saveAction)
		{
			if (!IsDeviceReady)
			{
				errorFileOperation = 2;
				return false;
			}
			StorageContainer container = null;
			try
			{
				container = OpenStorageContainer(containerName);
				if (container.FileExists(filename))
					container.DeleteFile(filename);

				Stream file = container.CreateFile(filename);

				try
				{
					saveAction(file);
				}
				catch
				{
					// Reported as a failed save below.
					file.Close();
					throw;
				}
				file.Close();
				if (container != null)
					container.Dispose();
				// The device is checked again after writing, so a disconnect during the save is
				// reported as a failure with code 2.
				if (!IsDeviceReady)
				{
					errorFileOperation = 2;
					return false;
				}
				return true;
			}
			catch
			{
				errorFileOperation = 2;
				if (container != null)
					container.Dispose();
			}
			return false;
		}

		public bool LoadEx(string containerName, FileActionEx loadAction)
		{
			if (!IsDeviceReady)
			{
				errorFileOperation = 1;
				return false;
			}
			StorageContainer container = null;
			try
			{
				container = OpenStorageContainer(containerName);
				// The callback gets the whole container. An error code is set only if it throws.
				loadAction(container);

				// Load is done
				container.Dispose();
				return true;
			}
			catch
			{
				errorFileOperation = 1;
				if (container != null) container.Dispose();
			}
			return false;
		}

		public long GetFreeSpace()
		{
			// Returns 0 when no device is ready.
			if (IsDeviceReady) return storageDevice.FreeSpace;
			return 0;
		}

		public bool FileExists(string containerName, string filename)
		{
			bool exists = false;
			if (!IsDeviceReady)
				return false;

			StorageContainer container = null;
			try
			{
				container = OpenStorageContainer(containerName);
				exists = container.FileExists(filename);
				container.Dispose();
				return exists;
			}
			catch
			{
				// Exceptions are swallowed without setting an error code, and the method reports
				// false.
				if (container != null) container.Dispose();
			}
			return false;
		}

		public void DeleteFile(string containerName, string filename)
		{
			// Does nothing when no device is ready. A missing file or an exception is ignored.
			if (!IsDeviceReady)
				return;

			StorageContainer container = null;
			try
			{
				container = OpenStorageContainer(containerName);
				if (container.FileExists(filename))
					container.DeleteFile(filename);
				container.Dispose();
			}
			catch
			{
				if (container != null) container.Dispose();
			}
		}
	}
}
