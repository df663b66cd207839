/*
 * Holds one AudioSource and nine sound clips that the scene wires in; PlayOnce plays any given
 * clip through that source at a volume scale, over whatever is already playing.
 */
using UnityEngine;

public class SoundController : MonoBehaviour
{
    public AudioSource source;

    public AudioClip snakeUp;
    public AudioClip snakeDown;
    public AudioClip snakeLeft;
    public AudioClip snakeRight;
    public AudioClip powerUp;
    public AudioClip seDeuMal;
    public AudioClip eat;
    public AudioClip rejectPiece;
    public AudioClip estorou;

    public void PlayOnce(AudioClip clip, float volume) {
        source.PlayOneShot(clip, volume);
    }
}
