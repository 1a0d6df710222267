using UnityEngine;

/// <summary>
/// Contains modular functions for serializing and deserializing objects used over the network.
/// 
/// <para>The default "Serialize" function in Quaternion, Vector3, etc. takes up 32 bits for each
/// component (x, y, z, w, etc.) that can be saved using only 10 bits with no real loss to the
/// end user.</para>
/// </summary>
public partial class NetworkSerialization
{
    #region UnitQuaternion:

    /// <summary>
    /// Takes the w component of a unit quaternion (x*x + y*y + z*z + w*w == 1) packs in x,y,z with 10,11,10 bits of precision (11 for y
    /// because it is &lt;&lt; 10 and there are 31 "free" bits in an unsigned int).  Total out is 4 bytes, down from 16.
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="q"></param>
    public static void SerializeUnitQuaternion(BitStream stream, Quaternion q)
    {
        uint packedQuat = PackUnitQuaternion(q);
        int packedQuatVal = (int)packedQuat;
        stream.Serialize(ref packedQuatVal);
    }

    public static void DeserializeUnitQuaternion(BitStream stream, out Quaternion q)
    {
        int packedQuatVal = 0;
        stream.Serialize(ref packedQuatVal);
        uint packedQuat = (uint)packedQuatVal;
        UnpackUnitQuaternion(packedQuat, out q);
    }
    #endregion

    #region Vector3:
    public static void SerializeVector3(BitStream stream, ref Vector3 v)
    {
        // use a 16-bit packing mechanism
        short vx = PackFloat16bits(v.x);
        short vy = PackFloat16bits(v.y);
        short vz = PackFloat16bits(v.z);

        // save
        stream.Serialize(ref vx);
        stream.Serialize(ref vy);
        stream.Serialize(ref vz);
    }

    public static void DeserializeVector3(BitStream stream, out Vector3 v)
    {
        short vx = 0, vy = 0, vz = 0;

        // load
        stream.Serialize(ref vx);
        v.x = UnpackFloat16bits(vx);
        stream.Serialize(ref vy);
        v.y = UnpackFloat16bits(vy);
        stream.Serialize(ref vz);
        v.z = UnpackFloat16bits(vz);
    }
    #endregion

    #region Floats:
    public static void SerializeFloatNeg1ToPos1_8Bits(BitStream stream, float val)
    {
        // convert data
        char packedData = (char)PackFloatNeg1ToPos1_Into_8bits(val);
        stream.Serialize(ref packedData);
    }

    public static void DeserializeFloatNeg1ToPos1_8Bits(BitStream stream, out float val)
    {
        // convert data
        char packedData = '\0';
        stream.Serialize(ref packedData);

        val = UnpackFloatNeg1ToPos1_From_8bits((byte)packedData);
    }
    #endregion

    #region Low-level packing/unpacking helpers:
    // only clamps for safety in
    public static byte PackFloatNeg1ToPos1_Into_8bits(float val)
    {
        // clamp
        float clampedVal = val;
        if (clampedVal < -1f)
        {
            Debug.LogWarning("value out of range: " + val);
            clampedVal = -1f;
        }
        else if (clampedVal > 1f)
        {
            Debug.LogWarning("value out of range: " + val);
            clampedVal = 1f;
        }

        // move from (-1, 1) --> (0,2)
        clampedVal = clampedVal + 1;

        // crush to 8 bit resolution

        byte packedFloat = (byte)(clampedVal * 127);
        return packedFloat;
    }

    public static float UnpackFloatNeg1ToPos1_From_8bits(byte packedFloat)
    {
        float val = (float)packedFloat / 127;

        // move from (0, 2) --> (-1, 1)
        val = val - 1;

        // clamp just for safety
        if (val < -1)
        {
            val = -1f;
        }
        else if (val > 1)
        {
            val = 1f;
        }

        return val;
    }

    public static char PackFloatNeg1ToPos1_Into_Char(float val, int numBits)
    {
        float numBuckets = (1u << (numBits - 1)) - 2f;

        // clamp
        float clampedVal = val;
        if (clampedVal < -1f)
        {
            if (clampedVal < -1.00001f) Debug.LogWarning("value out of range: " + val);
            clampedVal = -1f;
        }
        else if (clampedVal > 1f)
        {
            if (clampedVal > 1.00001f) Debug.LogWarning("value out of range: " + val);
            clampedVal = 1f;
        }

        // move from (-1, 1) --> (0, 2)
        clampedVal = clampedVal + 1;

        char packedFloat = (char)((ushort)(clampedVal * numBuckets));
        return packedFloat;
    }

    public static float UnpackFloatNeg1ToPos1_From_Char(char packedFloat, int numBits)
    {
        float numBuckets = (1u << (numBits - 1)) - 2f;
        float val = (float)packedFloat / numBuckets;

        // move from (0, 2) --> (-1, 1)
        val = val - 1;

        // clamp just for safety
        if (val < -1)
        {
            val = -1f;
        }
        else if (val > 1)
        {
            val = 1f;
        }

        return val;
    }

    public static uint PackUnitQuaternion(Quaternion q)
    {
        int numBits = 0;

        uint packedQuat = 0;

        uint packedComponent = PackFloatNeg1ToPos1_Into_Char(q.x, 10);
        packedQuat |= packedComponent;
        numBits += 10;

        packedComponent = PackFloatNeg1ToPos1_Into_Char(q.y, 11);
        packedQuat |= (packedComponent << (numBits % 32));
        numBits += 11;

        packedComponent = PackFloatNeg1ToPos1_Into_Char(q.z, 10);
        packedQuat |= (packedComponent << (numBits % 32));
        numBits += 10;

        if (q.w < 0)
        {
            // need to include the sign, 1 = negative, 0 = positive
            packedQuat |= ((uint)1 << (numBits % 32));
        }

        return packedQuat;
    }

    public static void UnpackUnitQuaternion(uint packedQuat, out Quaternion q)
    {
        int numBits = 0;

        q.x = UnpackFloatNeg1ToPos1_From_Char((char)(packedQuat & masks[10]), 10);
        numBits += 10;

        q.y = UnpackFloatNeg1ToPos1_From_Char((char)((packedQuat >> numBits) & masks[11]), 11);
        numBits += 11;

        q.z = UnpackFloatNeg1ToPos1_From_Char((char)((packedQuat >> numBits) & masks[10]), 10);
        numBits += 10;

        // w is rebuilt from x*x + y*y + z*z + w*w == 1, the sign comes from the last bit
        q.w = Mathf.Sqrt(Mathf.Max(0f, 1f - (q.x * q.x + q.y * q.y + q.z * q.z)));
        if (((packedQuat >> numBits) & masks[1]) != 0)
        {
            q.w = -q.w;
        }
    }

    /// <summary>
    /// The short looses resolution above 200 which isn't enough for top speeds (300).  There's no function
    /// to convert speed from meters/mile to cm per sec once (since Floats lose their resolution anyway) so
    /// just always split into whole and fractional components.
    /// </summary>
    /// <param name="f"></param>
    /// <returns></returns>
    public static short PackFloat16bits(float f)
    {
        float fInCM = f * 100;

        // strip out the fractional
        int iPacked = Mathf.RoundToInt(fInCM);

        // handle clamping:
        if (iPacked > short.MaxValue)
        {
            Debug.LogWarning("PackFloat16bits: " + f + " greater than max expected value...this will be clamped");
            iPacked = short.MaxValue;
        }
        else if (iPacked < short.MinValue)
        {
            Debug.LogWarning("PackFloat16bits: " + f + " less than min expected value...this will be clamped");
            iPacked = short.MinValue;
        }

        // pack!
        short fPacked = (short)iPacked;

        // send it over
        return fPacked;
    }

    public static float UnpackFloat16bits(short fPacked)
    {
        // just divide by 100 then add the fractional part back in
        float fInM = ((float)fPacked) / 100;

        return fInM;
    }
    #endregion
}

//masks for serializing very small numbers
//read the value, toss the bits we don't care about, and then bitwise-or the result with 
//one of the bits below
//http://stackoverflow.com/questions/9498898/serializing-and-deserializing-serializable-data-with-disparate-integer-formats
partial class NetworkSerialization
{
    static private uint[] masks = {

    0x00000000,
    0x00000001,
    0x00000003,
    0x00000007,
    0x0000000f,
    0x0000001f,
    0x0000003f,
    0x0000007f,
    0x000000ff,
    0x000001ff,
    0x000003ff,
    0x000007ff,
    0x00000fff,
    0x00001fff,
    0x00003fff,
    0x00007fff,
    0x0000ffff,
    0x0001ffff,
    0x0003ffff,
    0x0007ffff,
    0x000fffff,
    0x001fffff,
    0x003fffff,
    0x007fffff,
    0x00ffffff,
    0x01ffffff,
    0x03ffffff,
    0x07ffffff,
    0x0fffffff,
    0x1fffffff,
    0x3fffffff,
    0x7fffffff,
    0xffffffff };
}
