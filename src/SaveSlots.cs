/*
 * Reads the header of every save slot from a storage container so slots can be listed. ReadSlots
 * first marks all slots empty, then hands LoadSlotHeaders to StorageManager.LoadEx as the callback
 * that receives the container. Each slot file that exists and opens is marked non-empty after its
 * header is read. A header holds a date, four optional players and five integers, in that order.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using XLibrary;

namespace XnaGame
{
    public class SaveSlots
    {
        StorageManager StorageManager;
        public HeaderSaveSlot[] Slot;
        public int SlotCount;

        public SaveSlots(StorageManager storageManager, int slotCount)
        {
            this.StorageManager = storageManager;
            this.SlotCount = slotCount;
            Slot = new HeaderSaveSlot[slotCount];
            for (int x = 0; x < slotCount; x++)
            {
                // Room for four players per slot, matching the four entries each header holds.
                Slot[x].Player = new PlayerData[4];
            }
        }

        private void LoadHeader(Stream stream, int slot)
        {
            XBinaryReader xread = new XBinaryReader(stream);

            // Fields are read in the order they are stored: date, then for each of four players a
            // flag followed by that player's data when set, then tour, difficulty, selected city,
            // completed cities and city count.
            Slot[slot].Time = xread.ReadDateTime().ToString();
            for (int x = 0; x < 4; x++)
            {
                bool notNull = xread.ReadBoolean();
                // Cleared first, so a missing player never keeps data from an earlier read.
                Slot[slot].Player[x] = null;
                if (notNull)
                {
                    PlayerData player = new PlayerData(Vector3.Zero, 0f);
                    player.LoadData(xread);
                    Slot[slot].Player[x] = player;
                }
            }
            Slot[slot].Tour = xread.ReadInt32();
            Slot[slot].Difficulty = xread.ReadInt32();
            Slot[slot].CitySelected = xread.ReadInt32();
            Slot[slot].CityCompleted = xread.ReadInt32();
            Slot[slot].CityCount = xread.ReadInt32();
            xread.Close();
        }

        // INICIO DEL PROCESO DE LECTURA
        void LoadSlotHeaders(StorageContainer container)
        {
            for (int i = 0; i < SlotCount; i++)
            {
                string filename = Global.FilenameSave(i);
                if (container.FileExists(filename))
                {
                    try
                    {
                        // An error while parsing is caught inside, so the slot is still marked
                        // non-empty with whatever was read. An error opening the file is caught
                        // outside and leaves the slot empty.
                        using (Stream stream = container.OpenFile(filename, FileMode.Open))
                        {
                            try
                            {
                                LoadHeader(stream, i);
                            }
                            catch
                            {
                                stream.Close();
                            }
                            stream.Close();
                        }
                        Slot[i].IsEmpty = false;
                    }
                    catch
                    { }
                }
            }
        }

        public void ReadSlots()
        {
            for (int i = 0; i < SlotCount; i++)
                Slot[i].IsEmpty = true;

            StorageManager.LoadEx(Global.ContainerName, LoadSlotHeaders);
        }
    }
}
