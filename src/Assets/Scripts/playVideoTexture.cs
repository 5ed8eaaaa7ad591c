using UnityEngine;

// plays a movie on its object (its GUITexture, else its renderer) with the object's audio as the sound track
public class playVideoTexture : MonoBehaviour {

    public MovieTexture movTex;
    public Texture2D movTexGfx;     // the title picture shown with the movie in the movie window

    public void Playvideo() {
        GUITexture gt = (GUITexture)GetComponent(typeof(GUITexture));
        if (gt)
            gt.texture = movTex;
        else if (renderer)
            renderer.material.mainTexture = movTex;
        movTex.Stop();
        movTex.Play();
        if (audio)
            audio.Play();
    }

    public void Stopvideo() {
        if (movTex)     // videoTrigger.stopVideo stops every screen, also those without a movie
            movTex.Stop();
        if (audio)
            audio.Stop();
    }

    public MovieTexture getMovieTexture() {
        return movTex;
    }

    public Texture2D getMovieTextureGraphic() {
        return movTexGfx;
    }
}
