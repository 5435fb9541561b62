namespace evsaNor.ApiCommunication2
{
    public class LoginTokenContract
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        /// <summary>
        /// Joins token_type and access_token with one space, so "Bearer" and "abc" give "Bearer
        /// abc"; a null part becomes empty text.
        /// </summary>
        public override string ToString()
        {
            return this.token_type + " " + this.access_token;
        }
        /// <summary>
        /// Lets an instance be used where a string is expected, giving the same text as ToString.
        /// </summary>
        public static implicit operator string(LoginTokenContract ct)
        {
            return ct.ToString();
        }
    }
}
