/*
 * Loads the resources for the map screen while the loading screen reports progress. It saves to
 * slot 0 when a new game starts or for type 2, and type 2 loads only the map resources. Unloading
 * then opens the map editor or the tactical map.
 */
using System;

namespace XnaGame
{
	class LoadGame : LoadingScreen
	{
		// 0:New game
		// 1:LoadMap
		// 2:LoadExcursion
		int type;

		public LoadGame(int loadType)
		{
			type = loadType;
		}

		public override void LoadContent()
		{
			AppInstance.Res.PlaySong(1, "Sounds/SMap");
		}
		
		public override void UnloadContent()
		{
			ScreenManager.AddScreen(AppInstance.EditMap ? (Screen)new MapEditor() : new TacticalMap(), ControllingPlayer);
			AppInstance.Res.Unload(0);
			GC.Collect();
		}

		public override void LoadData()
		{
			ScreenManager.ChangeBackground(AppInstance.Res.LoadBkMap());
			// Guardamos la partida ahora.
			if (type == 0 || type == 2)
				AppInstance.GData.SaveGame(0);

			AppInstance.Res.LoadMapResources();
			if (type == 2)
				return;

			int index = 0;
			// LoadWorldResources is called with indices 0, 1, 2… and returns a percentage for each
			// chunk until it returns -1, which ends the loop at 100%.
			while (true)
			{
				// Load resources.
				int percent = AppInstance.Res.LoadWorldResources(index++);
				if (percent == -1)
				{
					_percent = 100;
					break;
				}
				_percent = percent;
			}
			_percent = 100;
		}
	}
}
