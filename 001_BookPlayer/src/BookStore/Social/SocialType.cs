/*
 * Social networks a login can target; unknown is the zero default value.
 */
namespace BookStore.Social
{
	public enum SocialType
	{
		unknown,
		facebook,
		odnoklassniki,
		vkontakte
	}

}
