/*
 * Drives a VehicleController from the Horizontal and Vertical input axes each frame, but switches
 * itself off at Start when any CarIA exists in the scene.
 */
using UnityEngine;

public class VehicleKeyboardInput : MonoBehaviour
{
    // VARIABLES PRIVADAS
    private VehicleController vehicleController;

    // FUNCIONES POR DEFECTO
    private void Start()
    {
        vehicleController = GetComponent<VehicleController>();
        CarIA _ia = FindObjectOfType<CarIA>();
        if (_ia != null)
        {
            enabled = false;
        }
    }
    private void Update()
    {
        vehicleController.Steering = Input.GetAxis("Horizontal");
        vehicleController.Throttle = Input.GetAxis("Vertical");
    }
}
