/*
 * Sets the Animator bool parameters that pick the player's pose along a bed-to-desk sequence. Each
 * public Anim method writes the whole set of flags at once, so the result does not depend on the
 * previous state. The flags build up in order: later steps keep SittingUp, GettingOffBed,
 * SitInChair and SitInChairIdle true, and the return to bed clears them and raises BackToBed.
 * Every method writes Begin and StartWritingAgain false. Only AnimWriting, AnimReading and
 * AnimStopReading write Reading and StopReading, so the other methods leave those two as they
 * were.
 */
using UnityEngine;

public class PlayerAnimationStates : MonoBehaviour
{
    Animator playerAnimator;
    /// <summary>
    /// The Animator is fetched in Awake, which runs before any Start, so other components may call
    /// the Anim methods from their own Start.
    /// </summary>
    void Awake()
    {
        playerAnimator = GetComponent<Animator>();
    }


    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

       
    }

    /// <summary>
    /// Clears every progress flag, returning to the starting state in bed.
    /// </summary>
    public void AnimInBed()
    {

        
            playerAnimator.SetBool("Begin", false);
            playerAnimator.SetBool("SittingUp", false);
            playerAnimator.SetBool("GettingOffBed", false);
            playerAnimator.SetBool("SitInChair", false);
            playerAnimator.SetBool("SitInChairIdle", false);
            playerAnimator.SetBool("StartWriting", false);
            playerAnimator.SetBool("Writing", false);
            playerAnimator.SetBool("StopWriting", false);
            playerAnimator.SetBool("StartWritingAgain", false);
            playerAnimator.SetBool("BackToBed", false);
        

        
    }

    /// <summary>
    /// Raises SittingUp alone; every other flag written here is false.
    /// </summary>
    public void AnimSittingUp()
    {
        
            playerAnimator.SetBool("Begin", false);
            playerAnimator.SetBool("SittingUp", true);
            playerAnimator.SetBool("GettingOffBed", false);
            playerAnimator.SetBool("SitInChair", false);
            playerAnimator.SetBool("SitInChairIdle", false);
            playerAnimator.SetBool("StartWriting", false);
            playerAnimator.SetBool("Writing", false);
            playerAnimator.SetBool("StopWriting", false);
            playerAnimator.SetBool("StartWritingAgain", false);
            playerAnimator.SetBool("BackToBed", false);
        
    }

    /// <summary>
    /// Adds GettingOffBed while keeping SittingUp raised.
    /// </summary>
    public void AnimGetOffBed()
    {
        
            playerAnimator.SetBool("Begin", false);
            playerAnimator.SetBool("SittingUp", true);
            playerAnimator.SetBool("GettingOffBed", true);
            playerAnimator.SetBool("SitInChair", false);
            playerAnimator.SetBool("SitInChairIdle", false);
            playerAnimator.SetBool("StartWriting", false);
            playerAnimator.SetBool("Writing", false);
            playerAnimator.SetBool("StopWriting", false);
            playerAnimator.SetBool("StartWritingAgain", false);
            playerAnimator.SetBool("BackToBed", false);
        
    }

    /// <summary>
    /// Raises SitInChair and SitInChairIdle together on top of the earlier steps, with all writing
    /// flags cleared.
    /// </summary>
    public void AnimSittingInChair()
    {
       
            playerAnimator.SetBool("Begin", false);
            playerAnimator.SetBool("SittingUp", true);
            playerAnimator.SetBool("GettingOffBed", true);
            playerAnimator.SetBool("SitInChair", true);
            playerAnimator.SetBool("SitInChairIdle", true);
            playerAnimator.SetBool("StartWriting", false);
            playerAnimator.SetBool("Writing", false);
            playerAnimator.SetBool("StopWriting", false);
            playerAnimator.SetBool("StartWritingAgain", false);
            playerAnimator.SetBool("BackToBed", false);

    }

    /// <summary>
    /// Besides the bools, this fires StartWritingTrigger, which stays set until an Animator
    /// transition consumes it. It also clears both reading flags, so no reading state is left
    /// raised when writing begins.
    /// </summary>
    public void AnimWriting()
    {
        
            playerAnimator.SetBool("Begin", false);
            playerAnimator.SetBool("SittingUp", true);
            playerAnimator.SetBool("GettingOffBed", true);
            playerAnimator.SetBool("SitInChair", true);
            playerAnimator.SetBool("SitInChairIdle", true);
            playerAnimator.SetBool("Reading", false);
            playerAnimator.SetBool("StopReading", false);
            playerAnimator.SetTrigger("StartWritingTrigger");
            playerAnimator.SetBool("StartWriting", true);
            playerAnimator.SetBool("Writing", true);
            playerAnimator.SetBool("StopWriting", false);
            playerAnimator.SetBool("StartWritingAgain", false);
            playerAnimator.SetBool("BackToBed", false);
        
    }
    /// <summary>
    /// Swaps StartWriting and Writing for StopWriting and keeps the seated flags raised.
    /// </summary>
    public void AnimStopWriting()
    {
       
            playerAnimator.SetBool("Begin", false);
            playerAnimator.SetBool("SittingUp", true);
            playerAnimator.SetBool("GettingOffBed", true);
            playerAnimator.SetBool("SitInChair", true);
            playerAnimator.SetBool("SitInChairIdle", true);
            playerAnimator.SetBool("StartWriting", false);
            playerAnimator.SetBool("Writing", false);
            playerAnimator.SetBool("StopWriting", true);
            playerAnimator.SetBool("StartWritingAgain", false);
            playerAnimator.SetBool("BackToBed", false);

    }

    /// <summary>
    /// Unlike AnimInBed, which clears every flag it writes, this raises BackToBed and clears the
    /// rest.
    /// </summary>
    public void AnimBackToBed()
    {
       
            playerAnimator.SetBool("Begin", false);
            playerAnimator.SetBool("SittingUp", false);
            playerAnimator.SetBool("GettingOffBed", false);
            playerAnimator.SetBool("SitInChair", false);
            playerAnimator.SetBool("SitInChairIdle", false);
            playerAnimator.SetBool("StartWriting", false);
            playerAnimator.SetBool("Writing", false);
            playerAnimator.SetBool("StopWriting", false);
            playerAnimator.SetBool("StartWritingAgain", false);
            playerAnimator.SetBool("BackToBed", true);
    }

    /// <summary>
    /// Raises Reading together with StopWriting, the same StopWriting value that AnimStopWriting
    /// sets.
    /// </summary>
    public void AnimReading()
    {

        playerAnimator.SetBool("Begin", false);
        playerAnimator.SetBool("SittingUp", true);
        playerAnimator.SetBool("GettingOffBed", true);
        playerAnimator.SetBool("SitInChair", true);
        playerAnimator.SetBool("SitInChairIdle", true);
        playerAnimator.SetBool("StartWriting", false);
        playerAnimator.SetBool("Writing", false);
        playerAnimator.SetBool("Reading", true);
        playerAnimator.SetBool("StopReading", false);
        playerAnimator.SetBool("StopWriting", true);
        playerAnimator.SetBool("StartWritingAgain", false);
        playerAnimator.SetBool("BackToBed", false);
        
    }

    /// <summary>
    /// Lowers Reading and raises StopReading; StopWriting is cleared here, unlike in AnimReading.
    /// </summary>
    public void AnimStopReading()
    {

        playerAnimator.SetBool("Begin", false);
        playerAnimator.SetBool("SittingUp", true);
        playerAnimator.SetBool("GettingOffBed", true);
        playerAnimator.SetBool("SitInChair", true);
        playerAnimator.SetBool("SitInChairIdle", true);
        playerAnimator.SetBool("StartWriting", false);
        playerAnimator.SetBool("Writing", false);
        playerAnimator.SetBool("Reading", false);
        playerAnimator.SetBool("StopReading", true);
        playerAnimator.SetBool("StopWriting", false);
        playerAnimator.SetBool("StartWritingAgain", false);
        playerAnimator.SetBool("BackToBed", false);

    }
}
