/*
 * Holds inspector-set data for one crate type, exposed read-only: its ECRATE value, a piece count
 * and an array of probabilities. Print writes all three to the log on one line.
 */
using UnityEngine;
using FENLEREN.Debugging;
using System.Text;

namespace Battleship.Crates
{
public class CrateMetadata : ScriptableObject
{
    [SerializeField]
    private ECRATE m_CrateType;
    public ECRATE crateType
    {
        get { return m_CrateType; }
    }

    [SerializeField]
    private int m_BlueprintPieces;
    public int numPieces
    {
        get { return m_BlueprintPieces; }
    }

    [SerializeField]
    private float[] m_Probabilities;
    public float[] probabilities
    {
        get { return m_Probabilities; }
    }

    public void Print()
    {
        var sb = new StringBuilder();
        sb.Append("{");
        for (int i = 0; i < probabilities.Length; ++i)
        {
            sb.Append(probabilities[i]);
            sb.Append(",");
        }
        sb.Append("}");
        // Drops the comma after the last value, which sits just before the closing brace, so
        // {0.5,0.25,} becomes {0.5,0.25}.
        sb.Remove(sb.Length-2,1);
        M.LogF("CrateMetadata","crate: {0} pieces: {1} probabilities: {2}",crateType,numPieces,sb.ToString());
    }
}
}
