// Stand-in for FastNoise, written for this project; not the original library's code.

using System;

/// <summary>
/// Cellular (Worley) noise. Space is cut into unit cells after scaling by the frequency; each
/// cell holds one feature point placed by a hash of the seed and the cell's coordinates. A
/// sample returns a value tied to the cell of its nearest feature point, so every sample that
/// shares a nearest feature point gets the same value.
/// </summary>
public class FastNoise
{
    public enum NoiseType
    {
        Cellular
    }

    public enum CellularReturnType
    {
        CellValue
    }

    /// <summary>
    /// Feature points in cells further than this many cells away along any axis can never be
    /// nearest: the own cell's point lies within sqrt(3) &lt; 2 of any sample in that cell.
    /// </summary>
    private const int SearchRadius = 2;

    private readonly int _seed;
    private float _frequency = 1f;

    public FastNoise(int seed)
    {
        _seed = seed;
    }

    /// <summary>
    /// Cellular is the only noise type here, and it is always what GetCellular computes.
    /// </summary>
    public void SetNoiseType(NoiseType noiseType)
    {
    }

    /// <summary>
    /// CellValue is the only return type here, and it is always what GetCellular returns.
    /// </summary>
    public void SetCellularReturnType(CellularReturnType cellularReturnType)
    {
    }

    public void SetFrequency(float frequency)
    {
        _frequency = frequency;
    }

    /// <summary>
    /// Returns the value of the cell whose feature point is nearest to (x, y, z) after scaling
    /// by the frequency, in -1..1. Ties go to the cell found first (lowest x, then y, then z
    /// offset).
    /// </summary>
    public float GetCellular(float x, float y, float z)
    {
        x *= _frequency;
        y *= _frequency;
        z *= _frequency;

        int cellX = (int)MathF.Floor(x);
        int cellY = (int)MathF.Floor(y);
        int cellZ = (int)MathF.Floor(z);

        float bestDistance = float.MaxValue;
        int bestX = cellX;
        int bestY = cellY;
        int bestZ = cellZ;

        for (int cx = cellX - SearchRadius; cx <= cellX + SearchRadius; cx++)
        {
            float boxX = DistanceToCell(x, cx);
            for (int cy = cellY - SearchRadius; cy <= cellY + SearchRadius; cy++)
            {
                float boxY = DistanceToCell(y, cy);
                for (int cz = cellZ - SearchRadius; cz <= cellZ + SearchRadius; cz++)
                {
                    float boxZ = DistanceToCell(z, cz);
                    // Skip cells that cannot hold a nearer point than the best so far.
                    if (boxX * boxX + boxY * boxY + boxZ * boxZ >= bestDistance)
                    {
                        continue;
                    }

                    uint hash = Hash(_seed, cx, cy, cz);
                    float dx = cx + ToUnit(Mix(hash ^ 0x68E31DA4u)) - x;
                    float dy = cy + ToUnit(Mix(hash ^ 0xB5297A4Du)) - y;
                    float dz = cz + ToUnit(Mix(hash ^ 0x1B56C4E9u)) - z;
                    float distance = dx * dx + dy * dy + dz * dz;
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        bestX = cx;
                        bestY = cy;
                        bestZ = cz;
                    }
                }
            }
        }

        uint valueHash = Mix(Hash(_seed, bestX, bestY, bestZ) ^ 0x7FEB352Du);
        return ToUnit(valueHash) * 2f - 1f;
    }

    /// <summary>
    /// Distance along one axis from v to the cell interval [cell, cell + 1].
    /// </summary>
    private static float DistanceToCell(float v, int cell)
    {
        if (v < cell)
        {
            return cell - v;
        }
        if (v > cell + 1)
        {
            return v - (cell + 1);
        }
        return 0f;
    }

    private static uint Hash(int seed, int x, int y, int z)
    {
        unchecked
        {
            uint h = Mix((uint)seed ^ 0x9E3779B9u);
            h = Mix(h ^ ((uint)x * 0x8DA6B343u));
            h = Mix(h ^ ((uint)y * 0xD8163841u));
            h = Mix(h ^ ((uint)z * 0xCB1AB31Fu));
            return h;
        }
    }

    /// <summary>
    /// Scrambles all 32 bits so that nearby inputs give unrelated outputs.
    /// </summary>
    private static uint Mix(uint h)
    {
        unchecked
        {
            h ^= h >> 16;
            h *= 0x7FEB352Du;
            h ^= h >> 15;
            h *= 0x846CA68Bu;
            h ^= h >> 16;
            return h;
        }
    }

    /// <summary>
    /// Maps the top 24 bits to 0..1, both ends included, exactly representable as floats.
    /// </summary>
    private static float ToUnit(uint h)
    {
        return (h >> 8) * (1f / 16777215f);
    }
}
