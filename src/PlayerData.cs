using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

/// <summary>
/// One seat in the game, serialized by ToString into '#'-separated fields.
/// </summary>
public class PlayerData
{
    public string name;
    public string avatar = string.Empty;
    public ObscuredInt points;
    public bool me;
    public bool npc;
    public bool outFromGame;
    public string participantId;
    public int playerIndex;
        
    public PlayerData(string name, int points, bool me)
    {
        this.name = name;
        this.points = points;
        this.me = me;
        // The default avatar is 15 zero fields, for example "0;0;...;0;".
        for (int i = 0; i < 15; i++)
        {
            avatar += "0;";
        }
    }

    public PlayerData(string saved)
    {
        Init(saved);
    }
    public bool IsMan()
    {
        if(avatar == null || avatar.Length==0)
        {
            return true;
        }
        // The first avatar field decides gender here, and an empty avatar counts as a man.
        return avatar.StartsWith("1");
    }

    public override string ToString()
    {
        // The field order must match Init: name, points, avatar, me, npc, out. A '#' inside the
        // name is read back by Init from the last five fields.
        string result = name + "#" + points + "#" + avatar + "#" + (me ? "1" : "0") + "#" + (npc ? "1" : "0") + "#" + (outFromGame ? "1" : "0");
        return result;
    }

    public void Init(string saved)
    {
        if (saved.Length == 0)
        {
            name = "Гость";
            points = 0;
            avatar = string.Empty;
            me = true;
            outFromGame = false;
        }
        else
        {
            // At least 4 fields are required. The npc and out fields are optional, which keeps
            // shorter strings readable.
            string[] a = saved.Split('#');
            // More than six fields come from a '#' in the name: it takes all but the last five.
            if (a.Length > 6)
            {
                string[] fields = new string[6];
                fields[0] = string.Join("#", a, 0, a.Length - 5);
                Array.Copy(a, a.Length - 5, fields, 1, 5);
                a = fields;
            }
            name = a[0];
            points = int.Parse(a[1]);
            avatar = a[2];
            me = a[3].Equals("1");
            if (a.Length > 4)
            {
                npc = a[4].Equals("1");
            }
            if (a.Length > 5)
            {
                outFromGame = a[5].Equals("1");
            }

        }
    }


}
