/*
 * Turns puzzle layout data (piece positions and a neighbour table) into PieceConfig objects. The
 * list is built on first access and then cached. Each piece's neighbours are looked up by its id
 * written as a string.
 */
using System.Collections.Generic;
using PearlsPeril.Shared;
using Alsanor.Core.Utilities;
using Newtonsoft.Json;

namespace PearlsPeril.Config
{
	public class PuzzlesConfig
	{
		public List<PuzzlePieceConfigEntry> pieces;
		public Dictionary<string, int[]> neighbors;

		private List<PieceConfig> _pieceConfigList = null;

		public List<PieceConfig> PieceConfigList
		{
			get {

				// The list is built only when IsNullOrEmptyCollection holds for the cache, so
				// later reads return the same list instance.
				if (_pieceConfigList.IsNullOrEmptyCollection())
				{
					_pieceConfigList = new List<PieceConfig>();

					foreach (var piece in pieces)
					{
						// Neighbours are keyed by the decimal id, so piece 7 reads neighbors["7"];
						// a piece without an entry throws KeyNotFoundException.
						_pieceConfigList.Add( new PieceConfig(piece, neighbors[piece.id.ToString()]));
					}
				}

				return _pieceConfigList;
			}
		}
	}

	public class PuzzlePieceConfigEntry
	{
		public int id;
		public float x;
		public float y;
	}

	public class PieceConfig
    {
		public int id;
		
		public List<int> neighborPieces = new List<int>();

		public float PositionX { get; set; }
		private float _positionY;
		public float PositionY
		{
		   // The stored y is negated on read, so a config y of 120 gives PositionY -120.
		   get { return -1 * _positionY; }
		   set { _positionY = value; }
		}

		public PieceConfig(PuzzlePieceConfigEntry configEntry, int[] neighbors)
		{
			this.id = configEntry.id;
			PositionX = configEntry.x;
			PositionY = configEntry.y;

			neighborPieces.AddElements(neighbors);
		}
	}
}
