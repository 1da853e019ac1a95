/*
 * A screen saver that flies the player's stickers toward the camera. Sprites come from a fixed
 * pool parented to twinkleCam, spawn near spawnPoint with alpha 0, then fade in and move toward
 * world back each frame. The camera is in perspective while this mode has focus, and goes back to
 * orthographic and the room camera on losing focus or exiting. Showing an airplane sets the
 * animator's Showing flag.
 */
using Cinemachine;
using KindWords;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameModeScreenSaverStickers : GameModeScreenSaverBase
{
    public CinemachineVirtualCamera twinkleCam;
    public SpriteRenderer stickerPrefab;
    public float spawnRate = 5;
    public float speed = 10;
    public Transform spawnPoint;
    float spawnClock;
    public Queue<SpriteRenderer> stickerPool = new Queue<SpriteRenderer>();
    public Queue<SpriteRenderer> activeStickers = new Queue<SpriteRenderer>();
    public int poolSize = 50;
    public float fadeInSpeed = 1;
    public float spawnJitter = 10;
    public GameObject spaceGlitter;

    public override void DoStart(DoStartCompleteDelegate onComplete)
    {
        gm.cam.unityCam.orthographic = false;
        // Tops the pool up to poolSize, so a later start adds no more sprites.
        for (int p = stickerPool.Count + activeStickers.Count; p < poolSize; p++)
        {
            SpriteRenderer sr = Instantiate(stickerPrefab);
            sr.transform.parent = twinkleCam.transform;
            sr.name = "Flying Sticker " + p.ToString();
            sr.gameObject.SetActive(false);
            stickerPool.Enqueue(sr);
        }
        base.DoStart(onComplete);
    }

    public override void GainFocus()
    {
        spaceGlitter.gameObject.SetActive(true);
        gm.cam.unityCam.orthographic = false;
        gm.cam.SwitchCam(twinkleCam);
        base.GainFocus();
    }

    public override void DoUpdate()
    {
        // The clock keeps running while no sticker can spawn, so one appears on the first frame
        // the condition holds.
        spawnClock += Time.deltaTime;
        // spawnRate is the seconds between stickers. A player with no stickers gets none.
        if (spawnClock >= spawnRate && gm.mailman.userStatus.stickers.Count > 0)
        {
            // Spawn another
            SpriteRenderer sr = stickerPool.Dequeue();

            // Each spawn lands up to spawnJitter units up or down and left or right of spawnPoint,
            // with each axis chosen separately.
            sr.gameObject.transform.position = spawnPoint.position + Vector3.up * Random.Range(-spawnJitter, spawnJitter) + Vector3.right * Random.Range(-spawnJitter, spawnJitter);
            sr.gameObject.SetActive(true);

            Color c = sr.color;
            c.a = 0;
            sr.color = c;
            // The sprite is looked up from a random entry in the player's sticker list.
            sr.sprite = gm.stickerIndex.Get(gm.mailman.userStatus.stickers[Random.Range(0, gm.mailman.userStatus.stickers.Count)]).sprite;
            activeStickers.Enqueue(sr);
            spawnClock = 0;

            // The oldest sticker goes back to the pool, so the next Dequeue always finds a sprite.
            if (activeStickers.Count == poolSize)
            {
                // Example with poolSize 50 and spawnRate 5: the 50th active sticker sends the
                // oldest back, leaving 49 flying, so each one lives roughly 49 × 5 = 245 seconds.
                SpriteRenderer oldest = activeStickers.Dequeue();
                oldest.gameObject.SetActive(false);
                stickerPool.Enqueue(oldest);
            }

        }


        foreach (SpriteRenderer sr in activeStickers)
        {
            // Fully opaque stickers skip the fade; with fadeInSpeed 1, alpha climbs from 0 to 1 in
            // about one second.
            if (sr.color.a < 1)
            {
                Color c = sr.color;
                // Alpha rises by fadeInSpeed per second.
                c.a += Mathf.Min(Time.deltaTime * fadeInSpeed, 1);
                sr.color = c;
            }
            // Movement is speed units per second toward world back, whatever the sticker's fade
            // state.
            sr.transform.position += (Time.deltaTime * speed * Vector3.back);
        }

        base.DoUpdate();
    }

    public override void LoseFocus(ExitCompleteDelegate onComplete)
    {
        gm.cam.unityCam.orthographic = true;
        spaceGlitter.gameObject.SetActive(false);
        gm.cam.SwitchCam(gm.cam.room);

        base.LoseFocus(onComplete);
    }

    protected override void ShowAirplane(SoldeLia.Airplane a)
    {
        animator.SetBool("Showing", true);
        base.ShowAirplane(a);
    }
    protected override void HideCurrent()
    {
        animator.SetBool("Showing", false);
        gm.roomDisplay.currentRoom.kid.AnimStopReading();
        base.HideCurrent();
    }
    public override void DoExit(ExitCompleteDelegate onExitComplete)
    {
        gm.cam.unityCam.orthographic = true;
        spaceGlitter.gameObject.SetActive(false);
        animator.SetBool("Showing", false);
        gm.cam.SwitchCam(gm.cam.room);
        base.DoExit(onExitComplete);
    }
}
