/*
 * Picks a random idle variation for the Animator every five seconds. Update starts CheckAnimation
 * only when none is running, and isRunning stays true through the wait, so at most one runs at a
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IdleDecider : MonoBehaviour
{

    private bool isRunning = false;
    private IEnumerator coroutine;
    private int[] guesses = new int[10];
    public int guess;
    public Animator thisAnimator;

    void Start()
    {
        thisAnimator = gameObject.GetComponent<Animator>();
    }
    // Update is called once per frame
    void Update()
    {
        if (!isRunning)
        {
            coroutine = CheckAnimation();
            StartCoroutine(coroutine);
        }

    }

    public IEnumerator CheckAnimation()
    {
        isRunning = true;
        // Integer Random.Range excludes the upper bound, so guess is 0 to 9. A 4 sets Idle_2, a 7
        // sets Idle_3, and the other eight values clear both, giving each variant a one-in-ten
        // chance.
        guess = Random.Range(0, guesses.Length);

        if (guess == 4)
        {
            thisAnimator.SetBool("Idle_2", true);
            thisAnimator.SetBool("Idle_3", false);
        }
        else if (guess == 7)
        {
            thisAnimator.SetBool("Idle_3", true);
            thisAnimator.SetBool("Idle_2", false);
        }
        else
        {
            thisAnimator.SetBool("Idle_3", false);
            thisAnimator.SetBool("Idle_2", false);
        }



        yield return new WaitForSeconds(5);
        isRunning = false;
    }

}
