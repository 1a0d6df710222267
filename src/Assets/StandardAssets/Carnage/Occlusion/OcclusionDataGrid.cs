/*
 * Maps world X/Z onto a rectangle of square cells cellSize wide, stored row by row (z rows of x
 * cells) in a flat array. All x, z arguments are integer cell coordinates, that is, world position
 * divided by cellSize and floored. SetExtents must run before any lookup. After ClearData, lookups
 * return null or -1.
 */
using System;
using UnityEngine;

[Serializable]
public class OcclusionDataGrid
{
	public int cellSize = 50;
	public float cellCameraHeightThreshold = 10.0f;

	public int cellStartX = 0;
	public int cellEndX = 0;
	public int cellStartZ = 0;
	public int cellEndZ = 0;
	public float maxY;
	public float minY;

	public int NumCellsX
	{
		// The start and end cells are both included, so start -3 and end 3 give 7 cells.
		get { return cellEndX - cellStartX + 1; }
	}

	public int NumCellsZ
	{
		get { return cellEndZ - cellStartZ + 1; }
	}

	public OcclusionDataCell[] cells;


	public void SetExtents( Bounds collisionBounds )
	{
		ClearData();

		// The size is forced back to 50, whatever value was serialized.
		cellSize = 50;

		//sanitize bounds
		cellStartX = Mathf.FloorToInt(collisionBounds.min.x / cellSize);
		cellStartZ = Mathf.FloorToInt(collisionBounds.min.z / cellSize);
		// Bounds x from -120 to 130 give start floor(-2.4) = -3 and end ceil(2.6) = 3.
		cellEndX = Mathf.CeilToInt(collisionBounds.max.x / cellSize);
		cellEndZ = Mathf.CeilToInt(collisionBounds.max.z / cellSize);
		maxY = collisionBounds.max.y;
		minY = collisionBounds.min.y;

		cells = new OcclusionDataCell[NumCellsX * NumCellsZ];
	}

	public void ClearData()
	{
		cellStartX = 0;
		cellEndX = 0;
		cellStartZ = 0;
		cellEndZ = 0;
		cells = null;
	}
	
	public OcclusionDataCell GetCellWorld(int x, int z)
	{
		// With cellStartX -3, cellStartZ 0 and 7 columns, cell (1,2) is at index 7*2 + 4 = 18.
		// Only the flat index is range-checked, so an x outside the row can land on a neighbouring
		// row's cell; GetCameraCell checks x and z first.
		int cellIdx = (NumCellsX * (z - cellStartZ) + (x - cellStartX));
		
		if(cells == null || cells.Length == 0)
		{
			return null;
		}
		
		if(cellIdx < 0 || cellIdx >= cells.Length)
		{
			Debug.LogError("GetCellWorld(" + x + "," + z  + ") out of range");
			return null;
		}
		
		return cells[cellIdx];
	}
	
	public OcclusionDataCell GetCellWorld(int x, int z, float yPosition)
	{
		int cellIdx = (NumCellsX * (z - cellStartZ) + (x - cellStartX));
		
		if(cells == null || cells.Length == 0)
		{
			return null;
		}
		
		if(cellIdx < 0 || cellIdx >= cells.Length)
		{
			Debug.LogError("GetCellWorld(" + x + "," + z  + ") out of range");
			return null;
		}
		
		OcclusionDataCell cell = cells[cellIdx];
		
		// With minY 0, maxY 5 and the 10 threshold, a cell is accepted for y in [0, 15). Invalid
		// cells and cells with no visible entries also return null.
		if(cell.valid && cell.visable.Count > 0 && cell.minY <= yPosition && cell.maxY + cellCameraHeightThreshold > yPosition)
		{
			return cell;
		}
		
		return null;
	}

	/// <summary>
	/// Uses the same index formula, but returns -1 without logging.
	/// </summary>
	public int GetCellWorldIdx(int x, int z)
	{
		int cellIdx = (NumCellsX * (z - cellStartZ) + (x - cellStartX));
		
		if (cells == null || cells.Length == 0)
		{
			return -1;
		}

		if (cellIdx < 0 || cellIdx >= cells.Length)
		{
			return -1;
		}

		return cellIdx;
	}
	
	public void SetCellWorld(int x, int z, OcclusionDataCell cell)
	{
		int cellIdx = (NumCellsX * (z - cellStartZ) + (x - cellStartX));
		
		// Writes are silently dropped before SetExtents; indices out of range are logged and
		// dropped.
		if (cells == null)
		{
			return;
		}

		if(cellIdx < 0 || cellIdx >= cells.Length)
		{
			Debug.LogError("SetCellWorld(" + x + "," + z  + ") out of range");
			return;
		}
		
		cells[cellIdx] = cell;
	}
	
	public Vector3 GetCellWorldCenterPosition(int x, int z)
	{
		// This overload puts the centre at minY, while the cellIdx overload uses maxY.
		return new Vector3(x * cellSize, minY, z * cellSize) + new Vector3(0.5f * cellSize, 0, 0.5f * cellSize);
	}

	public Vector3 GetCellWorldCenterPosition(int cellIdx)
	{
		// Decodes the row-major index; with 7 columns, index 18 gives x = cellStartX + 4 and z =
		// cellStartZ + 2.
		int x = cellStartX + (cellIdx % NumCellsX);
		int z = cellStartZ + (cellIdx / NumCellsX);
		return new Vector3(x * cellSize, maxY, z * cellSize) + new Vector3(0.5f * cellSize, 0, 0.5f * cellSize);
	}

}
