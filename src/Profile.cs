/*
 * Holds a level and a coin count, defaulting to 1 and 100, and converts them to and from
 * colon-separated text bytes.
 */
using System;
using System.Text;

[Serializable]
public class Profile
{
    public int Level;
    public int Coins;

    public Profile()
    {
        Level = 1;
        Coins = 100;
    }

    /// <summary>
    /// Format of data is like "Level:1:Coins:100"
    /// </summary>
    private string GetString()
    {
        string str = String.Format("Level:{0}:Coins:{1}", Level, Coins);
        
        return str;
    }

    public byte[] ToBytes()
    {
        return Encoding.Default.GetBytes(GetString());
    }

    public static Profile FromBytes(byte[] data)
    {
        Profile profile = new Profile();

        string[] lines = Encoding.Default.GetString(data).Split(new char[] { ':' });
        
        // Tokens are read as key/value pairs: "Level:7:Coins:250" sets Level to 7 and Coins to
        // 250. Unknown keys are skipped, missing keys keep their defaults, and a non-numeric value
        // makes int.Parse throw.
        for (int i = 0; i < lines.Length - 1; i += 2)
        {
            if (lines[i] == "Level")
                profile.Level = int.Parse(lines[i + 1]);
            else if (lines[i] == "Coins")
                profile.Coins = int.Parse(lines[i + 1]);
        }
        return profile;
    }
}
