/*
 * Counts the level label up from the previous level to the new one, one step every updateTime
 * seconds, and spawns a particle effect at each step. Setup must run before Open so the count has
 * its bounds and label prefix. The closed flag makes the fuel refill once per opening, whether the
 * count finishes or the player closes first. Particles destroy themselves after two seconds, and
 * any that remain are destroyed on disable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelUpPopup : DRWindow
{
    [SerializeField] private UILabel levelLbl;
    public GameObject crossBtn;

    public GameObject levelUpParticles;

    public GameObject fuelText;

    public GameObject fuelGameObject;

    string levelStr;
    int fromLvl;
    int toLvl;

    List<GameObject> particlesArray;

    [SerializeField] private float updateTime = 0.25f;
    private bool closed;

    protected override void Awake()
    {
        particlesArray = new List<GameObject>();
        base.Awake();
    }

    public override void Open()
    {
        base.Open();
        closed = false;

        UIEventListener.Get(crossBtn).onClick += Close;

        if (Blackboard.Instance.premiumMode)
        {
            fuelText.SetActive(false);
            fuelGameObject.SetActive(false);
            // In premium mode the fuel elements are hidden, and the level label's parent moves
            // into the place of the fuel text.
            levelLbl.transform.parent.localPosition = fuelText.transform.localPosition;
        }
        StartCoroutine(LevelUp());
    }

    public override void Close(bool _withAnimation)
    {
        // Stopping the coroutines also stops pending DestroyParticles calls, so their particles
        // are left for OnDisable to destroy.
        StopAllCoroutines();
        if (!closed) Blackboard.Instance.FillFuel(EventTracker.FillFuel.Modes.LevelUp);

        closed = true;

        UIEventListener.Get(crossBtn).onClick -= Close;
        base.Close(_withAnimation);
    }

    public void Setup(int _prevLvl, int _newLbl)
    {
        levelStr = Localization.Get("_LEVEL") + " ";
        fromLvl = _prevLvl;
        toLvl = _newLbl;
        levelLbl.text = levelStr + fromLvl.ToString();
    }

    void OnDisable()
    {
        // Runs the base stack handling first, then destroys every particle still in the list.
        base.OnDisable();

        while (particlesArray.Count > 0)
        {
            GameObject g = particlesArray[0];
            particlesArray.Remove(g);
            DestroyImmediate(g);
        }
    }

    IEnumerator LevelUp()
    {
        // For example, Setup(3, 5) shows level 3, then level 4 after one wait and level 5 after
        // two.
        while (fromLvl < toLvl)
        {
            yield return new WaitForSeconds(updateTime);
            // Checked after each wait, so closing the window during a delay ends the count.
            if (closed) yield break;
            fromLvl++;
            levelLbl.text = levelStr + fromLvl.ToString();

            if (levelUpParticles != null)
            {
                GameObject g = Instantiate(levelUpParticles) as GameObject;
                g.transform.parent = levelLbl.transform;
                g.transform.localPosition = Vector3.forward;
                particlesArray.Add(g);
                StartCoroutine(DestroyParticles(g));
            }
        }
        if (!closed) Blackboard.Instance.FillFuel(EventTracker.FillFuel.Modes.LevelUp);
        closed = true;
    }

    IEnumerator DestroyParticles(GameObject _particles)
    {
        yield return new WaitForSeconds(2f);
        particlesArray.Remove(_particles);
        DestroyImmediate(_particles);
    }
}
