/*
 * Flies the object toward an intermediate point at 400 units/s until its y reaches that point. It
 * then draws on top of its siblings and descends toward the end point at half speed. It disables
 * itself once its y is at or below the end point's.
 */
using UnityEngine;

public class OwlFly : MonoBehaviour {

    public Transform _endPosition;
    public Transform _intermediatePosition;
    bool  _isLanding;
    float _speed = 400;

    void Update()
    {
        if (!_isLanding)
        {
            transform.position = Vector3.MoveTowards(transform.position, _intermediatePosition.position, _speed * Time.deltaTime);

            if (transform.position.y >= _intermediatePosition.position.y)
            {
                _isLanding = true;
                transform.SetAsLastSibling();
            }
        }
        else
        {
            transform.position = Vector3.MoveTowards(transform.position, _endPosition.position, (_speed/2) * Time.deltaTime);
        }

        if(_isLanding)
        {
            if(transform.position.y <= _endPosition.position.y)
            {
                enabled = false;
            }
        }
    }
}
