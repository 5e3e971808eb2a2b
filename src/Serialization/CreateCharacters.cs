/*
 * Binds a character form's input fields to a CharacterData and moves it to and from XML files
 * under GameManager.RootPath. Start creates an empty character, and SaveData copies thirteen
 * fields from the form and writes the file. ImportData replaces the character with a loaded one
 * and fills the form from it.
 */
using System.IO;
using UnityEngine.UI;
using UnityEngine;

namespace PELVOTIX.Serialization
{
    public class CreateCharacters : MonoBehaviour
    {
        /// <summary>
        /// SaveData needs Start to have run first, because it writes into this instance; ImportData
        /// replaces the instance outright.
        /// </summary>
        private CharacterData data;

        [Header("Information personelle: ")]
        [SerializeField]
        public InputField usernameInput;
        [SerializeField]
        public InputField Age;
        [SerializeField]
        public InputField Gender;
        [SerializeField]
        public InputField CharTrait;
        [SerializeField]
        public InputField CharPhysique;

        [Header("Histoire: ")]
        [SerializeField]
        public InputField History;
        [SerializeField]
        public InputField Evolution;

        [Header("Goute et intrétes: ")]
        [SerializeField]
        public InputField Like;
        [SerializeField]
        public InputField Dislike;
        [SerializeField]
        public InputField Passion;

        [Header("Personalité: ")]
        [SerializeField]
        public InputField Strength;
        [SerializeField]
        public InputField WeakPoint;

        [Header("Relation: ")]
        [SerializeField]
        public InputField Relation;

        public void Start()
        {
            this.data = new CharacterData();
        }

        public void SaveData()
        {
            // Only these thirteen text fields are written. familyName, past, future, the four
            // numeric traits and the asset ids keep what this instance already holds: defaults
            // after Start, or the loaded values after ImportData.
            this.data.name = usernameInput.text;
            this.data.age = Age.text;
            this.data.gender = Gender.text;
            this.data.charTrait = CharTrait.text;
            this.data.charPhysique = CharPhysique.text;
            this.data.history = History.text;
            this.data.evolution = Evolution.text;
            this.data.like = Like.text;
            this.data.dislike = Dislike.text;
            this.data.passion = Passion.text;
            this.data.strength = Strength.text;
            this.data.weakPoint = WeakPoint.text;
            this.data.relation = Relation.text;

            // The character's name is the file name, so two characters with the same name
            // overwrite one file, and an empty name writes a file called .xml.
            SerialisationManager.Save( System.IO.Path.Combine(GameManager.RootPath, data.name + ".xml"), this.data );
        }

        public void ImportData( string fileName ) {

            // Load assigns data through out and replaces the current character, so the id and the
            // fields the form doesn't show are saved next exactly as they came from the file.
            SerialisationManager.Load( Path.Combine( GameManager.RootPath, fileName ), out data );
            usernameInput.text = this.data.name;
            Age.text = this.data.age;
            Gender.text = this.data.gender;
            CharTrait.text = this.data.charTrait;
            CharPhysique.text = this.data.charPhysique;
            History.text = this.data.history;
            Evolution.text = this.data.evolution;
            Like.text = this.data.like;
            Dislike.text = this.data.dislike;
            Passion.text = this.data.passion;
            Strength.text = this.data.strength;
            WeakPoint.text = this.data.weakPoint;
            Relation.text = this.data.relation;

        }

        /// <summary>
        /// Only logs whether input is empty. input must not be null, because its Length is read.
        /// </summary>
        public void LockInput(string input) {
            if (input.Length > 0) {
                Debug.Log("input has entered");
            }

            if (input.Length == 0) {
                Debug.Log("input field EMPTY!");
            }
           
        }

    }
}
