/*
 * Lets the user pick a bubble type from a palette built from this object's children. Start
 * collects the Bubble of every child except the one named "active", and a touch picks the nearest
 * of them. SelectPallet stores that bubble's type and moves the _active marker onto it.
 */
using System.Collections.Generic;
using UnityEngine;

public class PalletController : MonoBehaviour
{
    public GameObject _bubblePrefab;
    public GameObject _active;

    private const float BEGIN_X = -9f;
    private const float BEGIN_Y = 6f;

    private PALLET_TYPE _selectedPalletType;

    List<Bubble> _palletItems = new List<Bubble>();

    // Use this for initialization
    void Start()
    {
        Init();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SelectPallet(Vector2 point)
    {
        Bubble bubble = GetCloseTouchBubble(point);

        SetSelectedPalletType(BubbleToPalletType(bubble));

        GetActiveGameObject().transform.position = bubble.transform.position;

        GetActiveGameObject().SetActive(true);
    }

    private PALLET_TYPE BubbleToPalletType(Bubble bubble)
    {
        // Relies on the bubble type and PALLET_TYPE sharing numeric values.
        return (PALLET_TYPE)bubble.GetBubbleType();
    }

    private Bubble GetCloseTouchBubble(Vector2 point)
    {
        // The search starts at 1000, so if no item is nearer than that the first one is returned;
        // an empty palette makes items[index] throw.
        float minimum = 1000f;
        int index = 0;

        List<Bubble> items = GetPalletItems();

        for(int i = 0; i < items.Count; ++i )
        {
            float distance = Vector3.Distance(point, items[i].transform.position);
            if( distance < minimum )
            {
                index = i;
                minimum = distance;
            }
        }

        return items[index];
    }

    /// <summary>
    /// Finds the nearest item the same way as GetCloseTouchBubble but returns only its type,
    /// leaving the selection and the marker unchanged.
    /// </summary>
    public PALLET_TYPE GetCloseTouchPalletItem(Vector2 point)
    {
        float minimum = 1000f;

        int index = 0;
        Vector3 mousePoint = point;

        List<Bubble> items = GetPalletItems();

        for(int i = 0; i < items.Count; ++i )
        {
            float distance = 
            Vector3.Distance(mousePoint, 
                             items[i].transform.position);
            if( distance < minimum )
            {
                index = i;
                minimum = distance;
            }
        }

        return BubbleToPalletType(items[index]);
    }

    private List<Bubble> GetPalletItems()
    {
        return _palletItems;
    }
    
    private void Init()
    {
        for( int i = 0; i < transform.childCount; ++i)
        {
            // The selection marker is itself a child, so its name keeps it out of the palette.
            if( transform.GetChild(i).name != "active" )
            {
                _palletItems.Add(transform.GetChild(i).GetComponent<Bubble>());
            }
        }
    }

    public PALLET_TYPE GetSelectedPalletType()
    {
        return _selectedPalletType;
    }

    private void SetSelectedPalletType(PALLET_TYPE type)
    {
        _selectedPalletType = type;
    }

    private GameObject GetActiveGameObject()
    {
        return _active;
    }
}
