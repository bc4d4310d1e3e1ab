/*
 * Topic and message type that BaseLaunch advertises for each publisher.
 */
using UnityEngine;

public class BasePublisher : MonoBehaviour
{
    public string topic;
    public string messageType;
}
