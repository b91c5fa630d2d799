/*
 * Holds a display string, an associated object and an optional ArrayList of child AmazeDataObject
 * items. The list is created on first use by add and insert; most readers treat a missing list as
 * empty, but clear and both remove overloads need it to exist. sortDataVectorByStrings orders the
 * children by their strings, and removeDuplicates keeps the first child for each string.
 */
using System;
using System.Collections;

namespace com.renvavo.amaze.engine
{
    public class AmazeDataObject
    {
        /// <summary>
        /// Ranges where right minus left is below 8, that is at most 8 elements, use the exchange
        /// sort instead of partitioning.
        /// </summary>
        private const int MIN_QUICKSORT_SIZE = 8;
        private object obj;
        private string str;
        private ArrayList dataVector;

        public AmazeDataObject()
        {
            str = null;
            obj = null;
            dataVector = null;
        }

        /// <summary>
        /// Reserves capacity only; the list still starts with no items.
        /// </summary>
        public AmazeDataObject(int numOfArgs)
        {
            dataVector = new ArrayList(numOfArgs);
        }
        
        public AmazeDataObject(string str, object obj)
        {
            this.str = str;
            this.obj = obj;
        }

        /// <summary>
        /// obj must not be null, since its ToString result becomes the display string.
        /// </summary>
        public AmazeDataObject(object obj)
        {
            this.str = obj.ToString();
            this.obj = obj;
        }

        /// <summary>
        /// Builds the child list through add, so an empty array leaves the list null.
        /// </summary>
        public AmazeDataObject(AmazeDataObject[] obj)
        {
            for (int i = 0; i < obj.Length; i++)
            {
                add(obj[i]);
            }
        }

        /// <summary>
        /// The string doubles as the object, so getObject returns the same string.
        /// </summary>
        public AmazeDataObject(string str)
        {
            this.str = str;
            this.obj = str;
        }

        public string getString()
        {
            return str;
        }

        public object getObject()
        {
            return this.obj;
        }

        public void setObjects(ArrayList vec)
        {
            dataVector = vec;
        }

        public ArrayList getObjects()
        {
            return this.dataVector;
        }

        public void add(AmazeDataObject dataObject)
        {
            if (dataVector == null)
            {
                dataVector = new ArrayList();
            }
            dataVector.Add(dataObject);
        }

        public void clear()
        {
            dataVector.Clear();
        }

        public void remove(AmazeDataObject dataObject)
        {
            dataVector.Remove(dataObject);
        }
        public void remove(int index)
        {
            dataVector.RemoveAt(index);
        } 

        /// <summary>
        /// True both when no list exists and when it holds no items.
        /// </summary>
        public bool isEmpty()
        {
            if (dataVector != null && dataVector.Count > 0)
            {
                return false;
            }
            return true;
        }

        public int Length()
        {
            if (dataVector != null)
            {
                return dataVector.Count;
            }
            return 0;
        }

        /// <summary>
        /// Returns null when there is no list or the index is at or past the end.
        /// </summary>
        public AmazeDataObject get(int index)
        {
            if (dataVector == null || dataVector.Count <= index)
            {
                return null;
            }
            return (AmazeDataObject)dataVector[index];
        }

        public void setObject(object obj)
        {
            this.obj = obj;
        }

        public void setString(string str)
        {
            this.str = str;
        }

        /// <summary>
        /// Falls back to Object.ToString, the type's full name, when no string was set.
        /// </summary>
        public override string ToString()
        {
            if (str == null)
            {
                return base.ToString();
            }
            return str.ToString();
        }

        /// <summary>
        /// Sorts a copied array and then refills the same ArrayList through clear and add, so other
        /// holders of that list see the new order. Fewer than two children leaves it untouched.
        /// Every child needs a non-null string for the comparisons.
        /// </summary>
        public void sortDataVectorByStrings()
        {
            int arrLen = Length();
            if (arrLen < 2)
            {
                return;
            }
            AmazeDataObject[] arr = new AmazeDataObject[arrLen];
            dataVector.CopyTo(arr);
            quickSortByStrings(arr, 0, arrLen - 1);
            clear();
            for (int i = 0; i < arrLen; i++)
            {
                add(arr[i]);
            }
        }

        private static void quickSortByStrings(AmazeDataObject[] arr, int left, int right)
        {
            AmazeDataObject temp;

            if ((right - left) < MIN_QUICKSORT_SIZE)
            {
                /* run straight insertion */
                for (int leftelem = left; leftelem <= right - 1; leftelem++)
                {
                    for (int rightelem = leftelem + 1; rightelem <= right; rightelem++)
                    {
                        if ((arr[leftelem].getString()).CompareTo(arr[rightelem].getString()) > 0)
                        {
                            temp = arr[leftelem];
                            arr[leftelem] = arr[rightelem];
                            arr[rightelem] = temp;
                        }
                    }
                }
                return;
            }

            /* run quick sort */
            AmazeDataObject pivot = choosePivot(arr, left, right);
            int i = partition(arr, left, right, pivot);
            // The split point i starts the right part, so [left, i-1] holds only strings below the
            // pivot.
            quickSortByStrings(arr, left, i - 1);
            quickSortByStrings(arr, i, right);
        }

        private static AmazeDataObject choosePivot(AmazeDataObject[] arr, int left, int right)
        {
            return (arr[left]);
        }

        /// <summary>
        /// Afterwards [left, l-1] is below the pivot and [l, right] is at or above it. For c, a, d,
        /// b the pass swaps c with b, then stops with l at 2, splitting off b, a. When nothing is
        /// smaller than the pivot, l stays at left with no swap made, so the pivot still sits at
        /// left. The method then returns left+1, which keeps the recursion from repeating the same
        /// range.
        /// </summary>
        private static int partition(AmazeDataObject[] arr,
                                     int left, int right, AmazeDataObject pivot)
        {
            int l = left;
            int r = right;
            while (l <= r)
            {
                while (arr[l].getString().CompareTo(pivot.getString()) < 0) l++;
                while (r >= l && arr[r].getString().CompareTo(pivot.getString()) >= 0) r--;
                if (l < r)
                {
                    AmazeDataObject temp = arr[l];
                    arr[l] = arr[r];
                    arr[r] = temp;
                    l++;
                    r--;
                }
            }
            if (l == left)
            {
                for (; l <= right; l++)
                {
                    if (arr[l].getString().Equals(pivot.getString()))
                    {
                        arr[l] = arr[left];
                        arr[left] = pivot;
                        break;
                    }
                }
                l = (left + 1);
            }
            return l;
        }

        public void insert(AmazeDataObject dataObject, int index)
        {
            if (dataVector == null)
            {
                dataVector = new ArrayList();
                dataVector.Add(dataObject);
                return;
            }
            if (index < dataVector.Count)
            {
                dataVector.Insert(index, dataObject);
                return;
            }
            dataVector.Add(dataObject);
        }

        /// <summary>
        /// Keeps the first child for each string. For each position, later children are scanned
        /// from the end, so removing one does not shift any index still to be visited; for example
        /// a, b, a, a becomes a, b. A child whose string is null is never used as the reference.
        /// </summary>
        public void removeDuplicates()
        {
            if (Length() < 2)
            {
                return;
            }

            AmazeDataObject element1;
            AmazeDataObject element2;
            for (int i = 0; i < dataVector.Count - 1; i++)
            {
                for (int j = dataVector.Count - 1; j > i; j--)
                {
                    element1 = (AmazeDataObject)dataVector[i];
                    element2 = (AmazeDataObject)dataVector[j];
                    if (element1 != null && element2 != null)
                    {
                        if (element1.getString() != null)
                        {
                            if (element1.getString().Equals(element2.getString()))
                            {
                                dataVector.RemoveAt(j);
                            } // end if element1.getString().Equals(element2.getString())
                        } // end if element1.getString() != null
                    } // end if element1 != null && element2 != null
                } // end for (int j = dataVector.Count - 1; j > i; j--) 

            } // end  for (int i = 0; i < dataVector.Count - 1; i++) 
        } // end removeDuplicates() 
    }
}
