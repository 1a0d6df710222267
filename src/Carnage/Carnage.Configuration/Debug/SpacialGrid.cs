/*
 * Buckets items of a generic type into a flat row-major grid of square cells over the X/Z plane,
 * ignoring height. AddEntry maps a position to one cell, creating cells lazily, and records how
 * far the item's extent spills past that cell's edges, so each cell keeps its largest spill.
 * FindEntriesInRadiusApprox turns a position and radius into a rectangle of cells clipped to the
 * grid.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpacialGrid<cellType>
{
    Cell[] grid;

    int width;
    int height;
    float cellSize;

    Vector3 minExtent;
    Vector3 maxExtent;

    /// <summary>
    /// Sizes the grid to cover the full span: min (0,0,0), max (10,0,25) and cellSize 5 give width
    /// 3, height 6, 18 cells.
    /// </summary>
    public SpacialGrid(Vector3 minExtent, Vector3 maxExtent, float cellSize, int maxEntries)
    {
        this.minExtent = minExtent;
        this.maxExtent = maxExtent;
        this.cellSize = cellSize;

        Vector3 distToTravel = maxExtent - minExtent;
        width = (int)(distToTravel.x / cellSize) + 1;
        height = (int)(distToTravel.z / cellSize) + 1;

        grid = new Cell[height * width];
    }

    public void AddEntry(cellType entry, Vector3 position, Vector3 extentSize)
    {
        int cellIndex = GetCellIndex(position);
        if (cellIndex == -1)
        {
            return;
        }

        if (grid[cellIndex] == null)
        {
            grid[cellIndex] = new Cell();
        }

        float cellEdgeOverlap = GetCellOverlap(position, extentSize);
        grid[cellIndex].Add(entry, cellEdgeOverlap);
    }

    /// <summary>
    /// Returns -1 for positions at or past maxExtent on X or Z, so AddEntry drops them, while
    /// positions below minExtent fall into cell 0; (7,0,12) with min 0 and cellSize 5 gives x 1, z
    /// 2, index 1+2*3=7.
    /// </summary>
    int GetCellIndex(Vector3 position)
    {
        if (position.x >= maxExtent.x || position.z >= maxExtent.z)
        {
            return -1;
        }

        int x, z;
        GetCellIndex(position, out x, out z);
        if (x < 0 || z < 0)
        {
            return 0;
        }
        return x + (z * width);
    }

    void GetCellIndex(Vector3 position, out int x, out int z)
    {
        Vector3 distToTravel = position - minExtent;
        distToTravel /= cellSize;
        x = (int)distToTravel.x;
        z = (int)distToTravel.z;
    }

    /// <summary>
    /// Measures, in cell units, how far a box reaching extentSize each way from the position pokes
    /// past the lower or upper edge of its cell on X or Z, returning the larger reach or 0; in-cell
    /// fraction (0.2, 0.6) with scaled extent 0.5 reaches -0.3 low and 1.1 high, giving max(0.3,
    /// 0.1) = 0.3.
    /// </summary>
    float GetCellOverlap(Vector3 position, Vector3 extentSize)
    {
        Vector3 distToTravel = position - minExtent;
        Vector3 cell = distToTravel / cellSize;
        cell.x = cell.x - Mathf.Floor(cell.x);
        cell.z = cell.z - Mathf.Floor(cell.z);

        Vector3 scaledExtents = extentSize / cellSize;

        Vector3 searchMax = cell + scaledExtents;
        Vector3 searchMin = cell - scaledExtents;
        float maxOverlap = Mathf.Min(searchMin.x, searchMin.z);
        float minOverlap = Mathf.Max(searchMax.x, searchMax.z);

        float overlap = Mathf.Max(-maxOverlap, minOverlap - 1);
        return overlap > 0 ? overlap : 0;
    }

    void FindEntriesInRadiusApprox(Vector3 position, float radius, out CellIterator iterator)
    {
        int cell_x, cell_z;
        GetCellIndex(position, out cell_x, out cell_z);

        // Radius 12 with cellSize 5 gives cellExtent 2, a 5x5 window; with cell_x 1 the start -1
        // is clipped to 0 and width drops to 4.
        int cellExtent = Mathf.FloorToInt(radius / cellSize);

        int width = (cellExtent * 2) + 1;
        int height = width;

        int start_x = cell_x - cellExtent;
        if (start_x < 0)
        {
            width += start_x;
            start_x = 0;
        }

        int end_x = cell_x + cellExtent;
        if (end_x >= this.width)
        {
            width -= (end_x - this.width + 1);
            end_x = this.width - 1;
        }

        if (width < 0)
        {
            width = 0;
        }

        int start_z = cell_z - cellExtent;
        if (start_z < 0)
        {
            height += start_z;
            start_z = 0;
        }

        int end_z = cell_z + cellExtent;
        if (end_z >= this.height)
        {
            height -= (end_z - this.height + 1);
            end_z = this.height - 1;
        }

        if (height < 0)
        {
            height = 0;
        }

        iterator.startCellIndex = start_x + (start_z * this.width);
        iterator.width = width;
        iterator.height = height;
    }

    class Cell
    {
        public List<cellType> entries = new List<cellType>();
        public float overlapDistance;

        public Cell()
        {

        }

        /// <summary>
        /// Keeps the largest overlap seen, so the cell's spill covers every entry in it.
        /// </summary>
        public void Add(cellType entry, float cellEdgeOverlap)
        {
            entries.Add(entry);
            if (cellEdgeOverlap > overlapDistance)
            {
                overlapDistance = cellEdgeOverlap;
            }
        }
    }

    struct CellIterator
    {
        public int startCellIndex;
        public int width;
        public int height;
    }
}
