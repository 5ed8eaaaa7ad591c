using UnityEngine;

// a .kmf character model: the colour surface codes stored with a character in the save DB
public class kmfModel
{
    public enum KE_SURFACECOLOURS
    {
        KE_EARCUFF = 18,    // x/y/z: texture positions + 1 of the cuffs, right (first of three) and left (second)
        KE_LEGBRACER = 19   // x: right, y: left bracer; first of three for the legs, second for the arms
    }
}
