/*
 * Cycles through a set of car objects on each mouse click, showing one at a time and its name.
 */
using UnityEngine;

public class ModelChanger : MonoBehaviour
{
    public GameObject[] cars;

    public GUIText carName;

    private int currentCarIndex;

    private void Start()
    {
        // Expects at least one car; only the name is set here, so which cars start active comes
        // from the scene.
        this.carName.text = this.cars[this.currentCarIndex].name;
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            this.cars[this.currentCarIndex].SetActive(false);
            this.currentCarIndex++;
            // Wraps to the start: with 3 cars, index 2 becomes 3 and then 0.
            if (this.currentCarIndex >= this.cars.Length)
            {
                this.currentCarIndex = 0;
            }
            this.cars[this.currentCarIndex].SetActive(true);
            this.carName.text = this.cars[this.currentCarIndex].name;
        }
    }
}
