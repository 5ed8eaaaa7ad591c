/*
 * Builds a resized copy of a texture by handing its pixels to a native scaling routine. The new
 * texture comes from the TextureTracker on "_PlayerSelect", which also receives the source when
 * destroySource is set.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class TextureResize : MonoBehaviour {

    [DllImport("UnityKWAS")]
    static extern void copyToScaling(System.IntPtr Data, int Width, int Height, int  Format, System.IntPtr target, int width, int height, int format);


    public Texture2D newSize( Texture2D Source,int newWidth,int newHeight, bool destroySource)
    {

        // A null source returns null, and DXT1 or DXT5 sources are rejected with an error.
        if( Source == null)
        {
            return(null);
        }
        else if( Source.format == TextureFormat.DXT1 ||
            Source.format == TextureFormat.DXT5)
        {
            Debug.LogError( "Source invalid format: " + Source.name );
            return (null);

        }

        TextureTracker	tt = (TextureTracker)GameObject.Find("_PlayerSelect").GetComponent( typeof(TextureTracker));
        Texture2D	target = tt.newTexture2D(this.gameObject, newWidth,newHeight,false );

        Color [] targetColors = target.GetPixels(0);

        // Both pixel arrays are pinned so the native call gets fixed addresses. The handles are
        // freed only after SetPixels and Apply have copied the result into the texture.
        GCHandle tc = GCHandle.Alloc(targetColors, GCHandleType.Pinned);

        Color [] sourceColors = Source.GetPixels(0);

        GCHandle sp = GCHandle.Alloc(sourceColors, GCHandleType.Pinned);

        //Call the DLL to do the heavy work
        copyToScaling(sp.AddrOfPinnedObject(), Source.width, Source.height, 3,tc.AddrOfPinnedObject(), newWidth, newHeight, 3);
        target.SetPixels(targetColors,0);

        target.Apply();



        //Now free all the Pinned handles
        tc.Free();
        sp.Free();

        if(destroySource == true)
        {
            tt.removeTexture2D(Source);
        }

        return(target);
    }
}
