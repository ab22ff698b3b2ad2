/*
 * Finds canvas UI objects by name to show, hide or query them. Lookups search only the canvas's
 * direct children, or their children for SetActiveChild. The first name match wins, and a miss
 * logs a warning instead of failing.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyCanvas : MonoBehaviour
{
    public Canvas canvas ;

    void Start()
    {
        Debug.Log("キャンバス取得 canvas:"+canvas);
    }
    public void SetActive( string name, bool isActive ) {

        // 表示更新
        foreach (Transform childTransform in canvas.transform) {
            if(childTransform.name == name ) {
                childTransform.gameObject.SetActive(isActive);
                return ;
            }
        }
        Debug.LogWarning("Not found objname:"+name);
    }
    /// <summary>
    /// A parent that holds no such child does not end the search; later children with the same
    /// parent name are tried too.
    /// </summary>
    public void SetActiveChild( string parentName, string name, bool isActive ) {

        // 表示更新
        foreach (Transform childTransform in canvas.transform) {
            if(childTransform.name == parentName ) {
                foreach (Transform childTransform2 in childTransform.transform) {
                    if(childTransform2.name == name ) {
                        childTransform2.gameObject.SetActive(isActive);
                        return ;
                    }
                }
            }
        }
        Debug.LogWarning("Not found obj parentName:"+parentName+" childName:"+name);
    }
    /// <summary>
    /// A missing object returns false, the same result as an inactive one.
    /// </summary>
    public bool IsActive( string name ) {

        // 表示状態の確認
        foreach (Transform childTransform in canvas.transform) {
            if(childTransform.name == name ) {
                if(childTransform.gameObject.GetActive()==true ){
                    return true ;
                }else{
                    return false ;
                }
            }
        }
        Debug.LogWarning("Not found objname:"+name);
        return false ;
    }
}
