/*
 * Moves the bus from player input each frame and animates its cabin: speed in mph, sideways
 * position, drift, wipers, door, steering wheel, gauges, and the clock and odometer built in
 * Start. Update first runs the parts that are only visual, then returns early unless
 * IsControlEnabled is set. While IsTowing is false, UpdatePlayerControls changes speed and
 * position. While it is true, the bus slides to a fixed lane and its speed is driven negative.
 * Other code reads ForwardVelocityMph and TotalDistanceTraveled and sets the towing and control
 * flags.
 */
using UnityEngine;

public class BusController : MonoBehaviour
{
    /// <summary>
    /// The wipers sweep between 0 and 50 degrees at 75 degrees per second, so one stroke takes
    /// about two thirds of a second.
    /// </summary>
    private const float _wiperAngularVelocity = 75f;
    private const float _maxWiperRotationZ = 50f;
    /// <summary>
    /// This is the top speed. Driving clamps speed to 0..45 and towing to -45..0, and the gauges
    /// and sideways speed scale by the fraction of it.
    /// </summary>
    private const float _maxVelocityMph = 45f;
    private const float _listStrength = 0.5f;
    private const float _maxListVelocity = 0.5f;
    private const float _roadHalfWidth = 3.5f;

    [SerializeField]
    private float _acceleration;

    /// <summary>
    /// _deceleration, _brakingDeceleration and _decelerationOffroad are added to the speed, not
    /// subtracted, so they must be negative in the inspector to slow the bus.
    /// </summary>
    [SerializeField]
    private float _deceleration;

    [SerializeField]
    private float _brakingDeceleration;

    [SerializeField]
    private float _decelerationOffroad;

    [SerializeField]
    private float _leftRightMovementSpeed;

    private Transform _wiperLeft;
    private Transform _wiperRight;
    private bool _wipersOn;
    private bool _wipersGoingUp;

    private float _currentVelocityMph;

    /// <summary>
    /// This is the rate per second at which the rightward drift builds while no steering input is
    /// held.
    /// </summary>
    [SerializeField]
    private float _listAcceleration;
    private float _listVelocity;
    private float _towPositionVelocity;

    private float _towDistanceTraveled;
    private float _towDistanceGoal;

    GameObject rtCamera;

    BusOdometer _odometer = null;
    BusClock _clock = null;

    /// <summary>
    /// Each needle keeps a target angle and a SmoothDamp velocity, and that velocity must persist
    /// between frames for the easing to work.
    /// </summary>
    Transform _heatGauge;
    float _heatGaugeTarget;
    float _heatGaugeVelocity;

    Transform _airPressureGauge;
    float _airPressureTarget;
    float _airPressureVelocity;

    Transform _spedometerGauge;
    float _spedometerVelocity;
    float _spedometerCurrent;
    float _spedometerTarget;

    Transform _steeringWheel;
    float _steeringWheelRotY;
    float _steeringWheelTarget;
    float _steeringWheelVelocity;

    AudioSource _offroadAudioSource;

    // Door open stuff
    bool _doorOpen;
    /// <summary>
    /// Door toggles are ignored until Time.time passes this value, which is set to the end of the
    /// running door animation.
    /// </summary>
    float _doorLockUntilTime;

    /// <summary>
    /// Holds the Time.time at which the bus last stopped, or 0 while it moves. The heat gauge warms
    /// up from this moment.
    /// </summary>
    public float BusStopTime { get; set; }
    public float ForwardVelocityMph { get { return _currentVelocityMph; } }
    public float TotalDistanceTraveled { get; set; }
    public bool IsTowing { get; set; }
    public bool IsControlEnabled { get; set; }

    /// <summary>
    /// Returns the bus to a standing start at x = 2 and zeroes the distance. It uses _odometer, so
    /// it only works after Start has created it.
    /// </summary>
    public void Reset()
    {
        _wipersGoingUp = true;
        transform.position = new Vector3(2, 0, 0);
        _currentVelocityMph = 0;
        _listVelocity = 0;
        _towPositionVelocity = 0;
        TotalDistanceTraveled = 0;
        BusStopTime = 0;
        _doorOpen = false;
        _odometer.SetValue(0);
    }

    /// <summary>
    /// Sets the heat needle at once, mapping 0..1 to 0..66 degrees (0.5 gives 33). The next Update
    /// smooths from there toward its own target.
    /// </summary>
    public void SlamHeatGauge(float valueZeroToOne)
    {
        _heatGauge.localRotation = Quaternion.Euler(0, Mathf.Lerp(0, 66, Mathf.Clamp01(valueZeroToOne)), 0);
    }

    // Use this for initialization
    void Start()
    {
        // If either wiper is missing, the wiper animation is skipped rather than failing.
        _wiperLeft = transform.GetChild(0).FindChild("wiper-l");
        _wiperRight = transform.GetChild(0).FindChild("wiper-r");

        // The odometer starts at 109.3 miles, and SetValue adds the distance travelled to that
        // reading.
        _odometer = new BusOdometer(109.3f,
            GameObject.Find("odometer_10ths").transform,
            GameObject.Find("odometer_01").transform,
            GameObject.Find("odometer_10").transform,
            GameObject.Find("odometer_100").transform,
            GameObject.Find("odometer_1000").transform,
            GameObject.Find("odometer_10000").transform);

        // The clock edits sharedMesh, so its UV changes apply to the mesh asset used by every
        // renderer that shares it.
        _clock = new BusClock(
            GameObject.Find("Hours_10").GetComponent<MeshFilter>().sharedMesh,
            GameObject.Find("Hours_01").GetComponent<MeshFilter>().sharedMesh,
            GameObject.Find("Minutes_10").GetComponent<MeshFilter>().sharedMesh,
            GameObject.Find("Minutes_01").GetComponent<MeshFilter>().sharedMesh);

        _heatGauge = GameObject.Find("TemperaturePointer").transform;
        _airPressureGauge = GameObject.Find("AirPressurePointer").transform;
        _spedometerGauge = GameObject.Find("SpeedometerPointer").transform;

        _steeringWheel = GameObject.Find("SteeringWheel").transform;

        // Reset has to come after the odometer exists, because it sets the odometer to zero.
        Reset();
    }

    // Update is called once per frame
    void Update()
    {
        // The clock shows local system time and refreshes every frame, whatever the control state.
        _clock.SetTime(System.DateTime.Now);

        if (Input.GetKeyDown(KeyCode.C))
        {
            // C toggles a render-target camera attached to the bus.
            if (rtCamera == null)
                AddRTCamera(transform);
            else
            {
                DestroyObject(rtCamera);
                rtCamera = null;
            }
        }

        // Door open/closed
        if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown("joystick button 2"))
        {
            // While a door animation is still running, presses do nothing. Each accepted press
            // flips the door state and plays the door sound.
            var a = transform.FindChild("TheBus(Clone)").animation;
            if (Time.time > _doorLockUntilTime)
            {
                if (_doorOpen)
                {
                    a.Play("Door_Close");
                    _doorLockUntilTime = Time.time + a["Door_Close"].length;
                }
                else
                {
                    a.Play("Door_Open");
                    _doorLockUntilTime = Time.time + a["Door_Open"].length;
                }

                _doorOpen = !_doorOpen;

                MonoSingleton<JankyAudio>.Instance.Play("dbus-dooropen");
            }
        }

        // Slowly rotate the steering wheel back to center if we're not holding any direction
        if (!IsTowing)
        {
            // While towing, the wheel is forced to centre; otherwise input sets its target.
            UpdateSteeringWheel();
        }
        else
        {
            _steeringWheelTarget = 0;
        }

        // The wheel eases toward its target with 0.5 s of smoothing, so it still turns when
        // control is disabled.
        _steeringWheelRotY = Mathf.SmoothDamp(_steeringWheelRotY, _steeringWheelTarget, ref _steeringWheelVelocity, 0.5f);
        _steeringWheel.localRotation = Quaternion.Euler(0, _steeringWheelRotY, 0);

        // Everything below moves the bus or its gauges and is skipped until control is enabled.
        if (!IsControlEnabled)
            return;

        if (!IsTowing)
        {
            UpdatePlayerControls();
            // Clamping after input stops braking from reversing the bus and stops acceleration at
            // 45 mph.
            _currentVelocityMph = Mathf.Clamp(_currentVelocityMph, 0, _maxVelocityMph);

            if (Mathf.Approximately(_currentVelocityMph, 0))
            {
                if (_offroadAudioSource != null)
                {
                    _offroadAudioSource.Stop();
                    _offroadAudioSource = null;
                }

                // On the first stopped frame BusStopTime is still 0, so the stop time is recorded
                // once. Moving again resets it to 0, so the next stop is recorded afresh.
                if (Mathf.Approximately(BusStopTime, 0))
                {
                    BusStopTime = Time.time;
                    transform.FindChild("TheBus(Clone)").animation.Stop("AirFreshener");
                }

                _airPressureTarget = 0;
            }
            else
            {
                if (transform.FindChild("TheBus(Clone)").animation.IsPlaying("AirFreshener") == false)
                {
                    transform.FindChild("TheBus(Clone)").animation["AirFreshener"].layer = 1;
                    transform.FindChild("TheBus(Clone)").animation.Play("AirFreshener");
                }

                // While moving, the air-pressure target jitters by up to 20 degrees around 135
                // each frame, which makes the needle wobble.
                _airPressureTarget = 135 + Random.Range(-20.0f, 20.0f);
                BusStopTime = 0f;
            }

            // The needle turns 4.5 degrees per mph, so 45 mph gives 202.5 degrees.
            _spedometerTarget = _currentVelocityMph * 4.5f; // *75/66.6
        }
        else
        {
            if (!Mathf.Approximately(transform.position.x, -1.75f))
            {
                // Towing eases the bus sideways to x = -1.75 with 4 s of smoothing. Speed
                // meanwhile falls by _acceleration per second down to -45, so the bus moves
                // backwards.
                float x = Mathf.SmoothDamp(transform.position.x, -1.75f, ref _towPositionVelocity, 4);
                transform.position = new Vector3(x, transform.position.y, transform.position.z);
            }

            _currentVelocityMph += (-_acceleration) * Time.deltaTime;
            _currentVelocityMph = Mathf.Clamp(_currentVelocityMph, -_maxVelocityMph, 0);

            _spedometerTarget = 0f;
            _airPressureTarget = 0;
        }

        // Multiplying mph by seconds and dividing by 3600 gives miles: 45 mph for one second adds
        // 0.0125. The clamp keeps backward towing from taking the total below zero.
        TotalDistanceTraveled += _currentVelocityMph * Time.deltaTime * 1f / 3600f;
        TotalDistanceTraveled = Mathf.Clamp(TotalDistanceTraveled, 0f, float.MaxValue);

        if (!IsTowing)
        {
            // The odometer stays frozen during towing and jumps to the total when driving resumes.
            _odometer.SetValue(TotalDistanceTraveled);
        }

        // The needle's current angle is read back from its rotation each frame and used as the
        // SmoothDamp start.
        _airPressureGauge.localRotation = Quaternion.Euler(0, Mathf.SmoothDamp(_airPressureGauge.localRotation.eulerAngles.y, _airPressureTarget, ref _airPressureVelocity, 0.9f), 0);

        _spedometerCurrent = Mathf.SmoothDamp(_spedometerCurrent, _spedometerTarget, ref _spedometerVelocity, 0.4f);
        _spedometerGauge.localRotation = Quaternion.Euler(0, _spedometerCurrent, 0);

        // The heat target is a full 66 degrees while towing. When stopped, it climbs over 15 s
        // from BusStopTime, so 7.5 s gives 33. When moving, it follows the speed fraction, so 22.5
        // mph gives 33.
        if (IsTowing)
        {
            _heatGaugeTarget = 66f;
        }
        else if (Mathf.Approximately(_currentVelocityMph, 0))
        {
            _heatGaugeTarget = Mathf.Lerp(0, 66, Mathf.Clamp((Time.time - BusStopTime) / 15.0f, 0f, 1f));
        }
        else
        {
            _heatGaugeTarget = Mathf.Lerp(0, 66, _currentVelocityMph / _maxVelocityMph);
        }

        _heatGauge.localRotation = Quaternion.Euler(0, Mathf.SmoothDamp(_heatGauge.localRotation.eulerAngles.y, _heatGaugeTarget, ref _heatGaugeVelocity, 0.2f), 0);
    }

    /// <summary>
    /// Later checks override earlier ones. Right beats left when both are held, and a non-zero
    /// Horizontal axis beats both, scaled to ±100 degrees.
    /// </summary>
    private void UpdateSteeringWheel()
    {
        bool currentlySteering = false;
        // Left
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            currentlySteering = true;
            _steeringWheelTarget = -100;
        }

        // Right
        if (Input.GetKey(KeyCode.RightArrow))
        {
            currentlySteering = true;
            _steeringWheelTarget = 100;
        }

        if (!Mathf.Approximately(Input.GetAxisRaw("Horizontal"), 0))
        {
            currentlySteering = true;
            _steeringWheelTarget = Input.GetAxisRaw("Horizontal") * 100f;
        }

        if (!currentlySteering)
        {
            _steeringWheelTarget = 0f;
        }
    }

    /// <summary>
    /// Works on a copy of the position and writes it back once at the end. In between it applies
    /// sideways moves, speed changes, road-edge drag with its gravel sound, and the wiper
    /// animation.
    /// </summary>
    private void UpdatePlayerControls()
    {
        var pos = transform.position;

        bool currentlySteering = false;
        // Left
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            // Sideways speed scales with forward speed, so a stopped bus cannot steer and at 22.5
            // mph it moves at half _leftRightMovementSpeed. Key moves and axis moves add together.
            pos.x -= Mathf.Lerp(0, _leftRightMovementSpeed, _currentVelocityMph / _maxVelocityMph) * Time.deltaTime;
            currentlySteering = true;
        }

        // Right
        if (Input.GetKey(KeyCode.RightArrow))
        {
            pos.x += Mathf.Lerp(0, _leftRightMovementSpeed, _currentVelocityMph / _maxVelocityMph) * Time.deltaTime;
            currentlySteering = true;
        }

        if (!Mathf.Approximately(Input.GetAxisRaw("Horizontal"), 0f))
        {
            pos.x += Mathf.Lerp(0, _leftRightMovementSpeed, _currentVelocityMph / _maxVelocityMph) * Time.deltaTime * Input.GetAxisRaw("Horizontal");
            currentlySteering = true;
        }

        // Lean with motion
        if (currentlySteering)
        {
            _listVelocity = 0;
        }
        else
        {
            _listVelocity += _listAcceleration * Time.deltaTime;
            _listVelocity = ListEase(_currentVelocityMph / _maxVelocityMph, 0f, _listVelocity);
            _listVelocity = Mathf.Clamp(_listVelocity, 0, _maxListVelocity);
            pos.x += _listVelocity * Time.deltaTime;
        }

        // Up
        bool currentlyAccelerating = false;
        // A Gas axis below -0.1 accelerates and above 0.1 brakes. If throttle and brake are both
        // held, both changes apply.
        if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey("joystick button 0") || Input.GetAxisRaw("Gas") < -0.1f)
        {
            _currentVelocityMph += _acceleration * Time.deltaTime;
            currentlyAccelerating = true;
        }

        // Down
        if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey("joystick button 1") || Input.GetAxisRaw("Gas") > 0.1f)
        {
            _currentVelocityMph += _brakingDeceleration * Time.deltaTime;
            currentlyAccelerating = true;
        }

        // Coasting drag applies only when neither pedal is held.
        if (!currentlyAccelerating)
        {
            _currentVelocityMph += _deceleration * Time.deltaTime;
        }

        // Check offroad
        float roadHalfWidth = 3f;
        // Beyond 3 units from centre, offroad drag adds to the other changes and a looping gravel
        // sound starts if none is playing. Returning to the road stops the sound.
        if (pos.x > roadHalfWidth || pos.x < -roadHalfWidth)
        {
            _currentVelocityMph += _decelerationOffroad * Time.deltaTime;
            if (_offroadAudioSource == null || _offroadAudioSource.isPlaying == false)
            {
                _offroadAudioSource = MonoSingleton<JankyAudio>.Instance.Play("dbus-gravel", true);
            }
        }
        else
        {
            if (_offroadAudioSource != null)
            {
                _offroadAudioSource.Stop();
                _offroadAudioSource = null;
            }
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            _wipersOn = !_wipersOn;
        }

        if (_wiperLeft != null && _wiperRight != null)
        {

            if (_wipersOn)
            {
                var rotation = _wiperLeft.localRotation;
                var current = rotation.eulerAngles;
                // The stroke reverses on reaching 50 or 0 degrees, and the clamp keeps one frame's
                // overshoot in range. The right wiper copies the left.
                if (_wipersGoingUp)
                {
                    current.z += _wiperAngularVelocity * Time.deltaTime;
                    if (current.z >= _maxWiperRotationZ)
                    {
                        _wipersGoingUp = false;
                    }
                }
                else
                {
                    current.z -= _wiperAngularVelocity * Time.deltaTime;
                    if (current.z <= 0)
                    {
                        _wipersGoingUp = true;
                    }
                }

                current.z = Mathf.Clamp(current.z, 0, _maxWiperRotationZ);
                rotation.eulerAngles = current;
                _wiperLeft.localRotation = rotation;
                _wiperRight.localRotation = rotation;
            }
            else
            {
                // When switched off, the wipers keep sweeping down until they rest at 0.
                var rotation = _wiperLeft.localRotation;
                var current = rotation.eulerAngles;
                if (current.z > 0)
                {
                    current.z -= _wiperAngularVelocity * Time.deltaTime;
                }

                current.z = Mathf.Clamp(current.z, 0, _maxWiperRotationZ);
                rotation.eulerAngles = current;
                _wiperLeft.localRotation = rotation;
                _wiperRight.localRotation = rotation;
            }
        }

        // The bus can leave the 3-unit road but never goes more than 4 units to either side.
        pos.x = Mathf.Clamp(pos.x, -4f, 4f);
        transform.position = pos;
    }

    /// <summary>
    /// Returns end scaled by t plus start; here it scales the drift by the speed fraction.
    /// </summary>
    private float ListEase(float t, float start, float end)
    {
        return end * t + start;
    }

    void AddRTCamera(Transform parent)
    {
        // The instance is kept in rtCamera so the next C press can destroy it.
        var cameraPrefab = Resources.Load<GameObject>("RenderTargetCamera");
        rtCamera = Object.Instantiate(cameraPrefab) as GameObject;
        rtCamera.transform.parent = parent.transform;
    }
}
