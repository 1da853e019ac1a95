/*
 * Holds the quotes and timing for a trailer sequence. Start appends a fixed set of 21 quotes to
 * the list assigned in the inspector, after any entries already stored there. ShowQuotesRoutine
 * hides the quote prefab and then waits five times for 20 seconds. A run started with
 * StartCoroutine therefore lasts about 100 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameModeQuoteTrailer : MonoBehaviour
{
    public List<string> quotes;

    public Vector2 offsetRange;
    public Vector2 offsetMinimum;
    public GameObject quotePrefab;
    public GameObject centerText;
    public Transform center;

    public void Start()
    {
        // Add appends rather than replaces, so each instance that runs Start ends up with these 21
        // entries after whatever the list already held.
        quotes.Add("It's nice to feel alive again");
        quotes.Add("Sometimes you forget how big the world is");
        quotes.Add("the world isn't such a bad place");
        quotes.Add("genuine and kind people are out there");
        quotes.Add("reminded me that there are good people all over the world");
        quotes.Add("I'm not alone in my struggles");
        quotes.Add("i burst into tears because of the overwhelming amount of positivity");
        quotes.Add("so much truly genuine feeling");
        quotes.Add("You get to help someone's day be better");
        quotes.Add("It makes me feel good to feel kind");
        quotes.Add("everyone is so nice");
        quotes.Add("we all have the capability to be so kind");
        quotes.Add("Everybody needs a kind word every now and then");
        quotes.Add("there are people out there who care about you");
        quotes.Add("Stangers are so kind");
        quotes.Add("there are others out there going through the same things you're going through");
        quotes.Add("there are so many kind people");
        quotes.Add("Talking to people about their problems made me forgot about my own problems");
        quotes.Add("The support that flows makes me tear up");
        quotes.Add("humanity maybe still has something going for it");
        quotes.Add("I feel noticed");
    }

    IEnumerator ShowQuotesRoutine()
    {
        // If the prefab is a scene object, deactivating it also hides it. Any copy instantiated
        // from it afterward starts inactive too.
        quotePrefab.SetActive(false);
        for (int i = 0; i < 5; i++)
        {
            yield return new WaitForSeconds(20);
        }
    }
}
