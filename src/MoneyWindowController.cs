/*
 * Shows the player's cash and gold on labels and plays a short spend effect whenever an amount
 * drops. Start fills both labels from the loaded save, and OnEnable and OnDisable attach and
 * detach ModifyMoney on the save's money-change event. Each effect is parented to its label,
 * tracked in a list, and destroyed after two seconds or when the object is disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MoneyWindowController : MonoBehaviour
{
    [SerializeField] private UILabel cashLbl = null;
    [SerializeField] private UILabel goldLbl = null;
    [SerializeField] private GameObject spendCashParticles;
    [SerializeField] private GameObject spendGoldParticles;
    
    public GameObject shopBtn;
    
    private List<GameObject> particlesArray;
    
    void Start()
    {
        particlesArray = new List<GameObject>();
        
        DRSaveGame account = SaveGame<DRSaveGame>.LoadedSaveGame;
        // With 0 as the previous amount, a non-negative balance never counts as a decrease, so no
        // particles spawn on the first display.
        ModifyMoney(0, account.cash, true, 0);
        ModifyMoney(0, account.gold, false, 0);
    }

    void OnEnable()
    {
        // The subscription is skipped when Blackboard.Instance is null.
        if (Blackboard.Instance != null)
        {
            Blackboard.saveGame.onMoneyChange += ModifyMoney;
        }
    }

    void OnDisable()
    {
        if (particlesArray != null)
        {
            // Pending effects are destroyed here instead of waiting for their coroutine, emptying
            // the list from the front.
            while (particlesArray.Count > 0)
            {
                GameObject fx = particlesArray[0];
                particlesArray.Remove(fx);
                DestroyImmediate(fx);
            }
        }

        Blackboard.saveGame.onMoneyChange -= ModifyMoney;
    }

    private void ModifyMoney(int _prevMoney, int _currentMoney, bool _isCash, float _discount)
    {
        // A missing gold label makes gold changes ignored.
        if (!_isCash && goldLbl == null )
            return;

        var targetLbl = _isCash ? cashLbl : goldLbl;

        targetLbl.text = _currentMoney.ToString("n0");

        // Only a decrease spawns particles: 1,200 to 900 does, while 900 to 1,200 only updates the
        // label.
        if (_prevMoney > _currentMoney)
            CreateParticles(_isCash, targetLbl);
    }

    private void CreateParticles(bool _isCash, UILabel _lbl)
    {
        GameObject particles = _isCash ? spendCashParticles : spendGoldParticles;
        GameObject fx = Instantiate(particles) as GameObject;
        fx.transform.parent = _lbl.transform;
        // Vector3.forward sets local z to 1, which places the effect in front of the label at its
        // own x and y.
        fx.transform.localPosition = Vector3.forward;

        particlesArray.Add(fx);

        StartCoroutine(DestroyParticles(fx));
    }

    private IEnumerator DestroyParticles(GameObject _particles)
    {
        yield return new WaitForSeconds(2.0f);
        particlesArray.Remove(_particles);
        DestroyImmediate(_particles);
    }
}
