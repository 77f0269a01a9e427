/*
 * Fades a title label in or out and reveals three stat bars one after another, each with a typed
 * name and an animated value. Show is a coroutine the caller must start. Every step checks that
 * the object is still active, so a Toggle that hides it cuts the reveal short.
 */
using UnityEngine;
using System.Collections;

public class CarSkillsDetailController : MonoBehaviour
{
    [SerializeField]
    EasyFontTextMesh upperLbl;
    [SerializeField]
    UI3DBar stat0;
    [SerializeField]
    UI3DBar stat1;
    [SerializeField]
    UI3DBar stat2;
    public float typeEffectTime = 0.05f;
    void Awake()
    {
        Toggle(false, 0);
    }

    public void Toggle(bool _show, float _time)
    {
        // Activated first so the tween and its completion can run even when hiding; on completion
        // the object stays active only if alpha reached 1.
        gameObject.SetActive(true);

        // Stops an earlier fade from still running against this one.
        Holoville.HOTween.HOTween.Kill(upperLbl);
        float alpha = _show ? 1 : 0;
        Holoville.HOTween.HOTween.To(upperLbl, _time, new Holoville.HOTween.TweenParms().Prop("Alpha", alpha).
            OnComplete(() => 
            {
                gameObject.SetActive(upperLbl.Alpha == 1);

            }));

        //Hide stats
        if (!_show)
        {
            stat0.Toggle(_show, _time);
            stat1.Toggle(_show, _time);
            stat2.Toggle(_show, _time);
        }
    }

    public IEnumerator Show(string _upperStr , string _str0, float _value0, string _str1, float _value1, string _str2, float _value2, float _time)
    {

        upperLbl.Text = _upperStr;
        stat0.gameObject.SetActive(false);
        stat1.gameObject.SetActive(false);
        stat2.gameObject.SetActive(false);

        // With _time at 1, the bars start at 0.7 s, 0.9 s and 1.1 s, and each animates over 0.2 s.
        yield return new WaitForSeconds( _time*0.7f);
        if (!gameObject.activeSelf) yield break;
        float delay = _time*0.2f;

        ShowStat(stat0, _str0, _value0, delay);
        yield return new WaitForSeconds(delay);
        if (!gameObject.activeSelf) yield break;

        ShowStat(stat1, _str1, _value1, delay);
        yield return new WaitForSeconds(delay);
        if (!gameObject.activeSelf) yield break;

        ShowStat(stat2, _str2, _value2, delay);

    }

    void ShowStat(UI3DBar _stat, string _str, float _value, float _time)
    {
        _stat.gameObject.SetActive(true);
        _stat.Toggle(true, _time);
        StartCoroutine(TypeEffect(_stat,_str));
        _stat.UpdateStatValue(_value, _time);
    }

    IEnumerator TypeEffect(UI3DBar _stat, string _txt)
    {
        string txt= string.Empty;
        foreach (char letter in _txt.ToCharArray())
        {
            txt += letter;
            _stat.UpdateStatName(txt);
            yield return new WaitForSeconds(typeEffectTime);
            if (!gameObject.activeSelf) yield break;
        }
    }
}
